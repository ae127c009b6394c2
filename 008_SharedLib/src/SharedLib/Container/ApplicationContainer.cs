/*
 * Holds the shared catalog of application profiles, categories, enterprises, deployment, license
 * and personal-user-file profiles, plus per-application ratings and usage statistics keyed by
 * application ID. Changes come in through Add, Remove and Unassign, or through ProcessArguments
 * from an event payload. Each of these wraps a type switch (AddItem, RemoveItem, UnassignItem) and
 * runs it on the given dispatcher, or on UIDispatcher by default. The AddReplace overloads insert
 * or swap items by ID and rewire parent links such as Executable.Container and Category.Container.
 * Each mutation raises an items event through RaiseItemsEvent, and the lookup, path-list and
 * Restruct methods read the same lazily created collections.
 */
using CoreLib;
using IntegrationLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SharedLib.Applications;
using SharedLib.Deployment;
using System.Windows.Threading;
using System.Collections;

namespace SharedLib.Container {



[Serializable]
public class ApplicationContainer : ContainerBase, IApplicationContainer
{
	/// <summary>
	/// Usage statistics keyed by application ID. The getter creates an empty dictionary on first
	/// read without going through the dispatcher and without raising a change notification; only
	/// the setter notifies.
	/// </summary>
	public Dictionary<int, ApplicationUsageStatistics> UsageStatistics {
		get {
			if (usageStattisitcs == null) {
				usageStattisitcs = new Dictionary<int, ApplicationUsageStatistics>();
			}

			return usageStattisitcs;
		}

		set {
			usageStattisitcs = value;
			RaisePropertyChanged("UsageStatistics");
		}
	}

	/// <summary>
	/// Ratings keyed by application ID, with the same lazy creation as UsageStatistics.
	/// AddReplace(Rating) keeps at most one rating per application by overwriting the entry for
	/// that ID.
	/// </summary>
	public Dictionary<int, Rating> ApplicationRatings {
		get {
			if (applicationRatings == null) {
				applicationRatings = new Dictionary<int, Rating>();
			}

			return applicationRatings;
		}

		set {
			applicationRatings = value;
			RaisePropertyChanged("ApplicationRatings");
		}
	}

	/// <summary>
	/// Lazily creates the collection on UIDispatcher's thread when a dispatcher exists and the
	/// caller is on another thread. With no dispatcher, or when already on its thread, it is
	/// created inline. Only the setter raises PropertyChanged. The other ObservableCollection
	/// properties below follow the same pattern.
	/// </summary>
	public ObservableCollection<ApplicationProfile> Applications {
		get {
			if (applications == null) {
				Action action = new Action(() =>
				{
					applications = new ObservableCollection<ApplicationProfile>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return applications;
		}

		set {
			applications = value;
			RaisePropertyChanged("Applications");
		}
	}

	public ObservableCollection<Category> Categories {
		get {
			if (categories == null) {
				Action action = new Action(() =>
				{
					categories = new ObservableCollection<Category>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return categories;
		}

		set {
			categories = value;
			RaisePropertyChanged("Categories");
		}
	}

	public ObservableCollection<Enterprise> Enterprises {
		get {
			if (enterprises == null) {
				Action action = new Action(() =>
				{
					enterprises = new ObservableCollection<Enterprise>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return enterprises;
		}

		set {
			enterprises = value;
			RaisePropertyChanged("Enterprises");
		}
	}

	public ObservableCollection<DeploymentProfile> DeploymentProfiles {
		get {
			if (deploymentProfiles == null) {
				Action action = new Action(() =>
				{
					deploymentProfiles = new ObservableCollection<DeploymentProfile>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return deploymentProfiles;
		}

		set {
			deploymentProfiles = value;
			RaisePropertyChanged("DeploymentProfiles");
		}
	}
		
	public ObservableCollection<LicenseProfile> LicenseProfiles {
		get {
			if (licenseProfiles == null) {
				Action action = new Action(() =>
				{
					licenseProfiles = new ObservableCollection<LicenseProfile>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return licenseProfiles;
		}

		set {
			licenseProfiles = value;
			RaisePropertyChanged("LicenseProfiles");
		}
	}

	public ObservableCollection<PersonalUserFile> PersonalUserFiles {
		get {
			if (personalUserFiles == null) {
				Action action = new Action(() =>
				{
					personalUserFiles = new ObservableCollection<PersonalUserFile>();
				});

				if (UIDispatcher == null || UIDispatcher.CheckAccess()) {
					action();
				} else {
					UIDispatcher.Invoke((Delegate)action);
				}
			}

			return personalUserFiles;
		}

		set {
			personalUserFiles = value;
			RaisePropertyChanged("PersonalUserFiles");
		}
	}

	/// <summary>
	/// Flattened view over the executables of every application. It is re-evaluated on each
	/// enumeration, so it reflects the current Applications contents.
	/// </summary>
	public IEnumerable<Executable> Executables {
		get {
			return Applications.SelectMany(x => x.Executables);
		}
	}

	/// <summary>
	/// Deployment profiles that IsAssigned does not find in any executable's DeploymentProfiles
	/// list.
	/// </summary>
	public IEnumerable<DeploymentProfile> UnasignedDeploymentProfiles {
		get {
			return DeploymentProfiles.Where(x => !IsAssigned(x, Executables));
		}
	}

	IEnumerable<ICategory> IApplicationContainer.Categories {
		get {
			return Categories;
		}
	}

	IEnumerable<IApplicationProfile> IApplicationContainer.Applications {
		get {
			return Applications;
		}
	}

	public ApplicationContainer()
	{
	}

	/// <summary>
	/// Dispatches on the runtime type, so callers passing object, as ProcessArguments does, still
	/// reach the right AddReplace overload. An item of any other type is ignored without an error.
	/// </summary>
	private void AddItem<T>(T item)
	{
		if (item == null) {
			throw new ArgumentNullException("Item", "Shared item cannot be null.");
		}

		if (item is Category) {
			AddReplace(item as Category);
		}

		else if (item is ApplicationProfile) {
			AddReplace(item as ApplicationProfile);
		}

		else if (item is DeploymentProfile) {
			AddReplace(item as DeploymentProfile);
		}

		else if (item is PersonalUserFile) {
			AddReplace(item as PersonalUserFile);
		}

		else if (item is LicenseProfile) {
			AddReplace(item as LicenseProfile);
		}

		else if (item is Rating) {
			AddReplace(item as Rating);
		}

		else if (item is ApplicationUsageStatistics) {
			AddReplace(item as ApplicationUsageStatistics);
		}

		else if (item is Enterprise) {
			AddReplace(item as Enterprise);
		}
	}

	private void RemoveItem<T>(T item)
	{		
		if (item == null) {
			throw new ArgumentNullException("Item", "Shared item cannot be null.");
		}

		if (item is Enterprise) {
			// Looks the enterprise up by ID so the stored instance is removed even when the
			// argument is a different object with the same ID.
			Enterprise oldItem = FindEnterprise((item as Enterprise).ID);
			if (oldItem != null)
			{
				// Before removal, clears Developer and Publisher back to 0 on every application
				// that pointed at this enterprise.
				foreach (ApplicationProfile profile in Applications.Where(x => x.Developer == oldItem.ID))
				{
					profile.Developer = 0;
				}
				foreach (ApplicationProfile profile in Applications.Where(x => x.Publisher == oldItem.ID))
				{
					profile.Publisher = 0;
				}

				Enterprises.Remove(oldItem);
				RaiseItemsEvent(item, null, ContainerItemEventType.Remove);	
			}
				
		}

		// This check is not chained with else to the enterprise branch above; an enterprise still
		// falls through the remaining type checks without matching any of them.
		if (item is Category) {
			Category category = FindCategory((item as Category).ID);
			if (category != null)
			{
				Categories.Remove(category);
				RaiseItemsEvent(item, null, ContainerItemEventType.Remove);	
			}
				
		}

		if (item is ApplicationProfile) {
			ApplicationProfile profile = FindApplication((item as ApplicationProfile).ID);
			if (profile != null)
			{
				// Removing an application also removes its usage statistics and rating through the
				// public Remove. Each of those raises its own Remove event before the
				// application's event.
				Applications.Remove(profile);
				if (UsageStatistics.ContainsKey(profile.ID)) {
					Remove(UsageStatistics[profile.ID]);
				}

				if (ApplicationRatings.ContainsKey(profile.ID)) {
					Remove(ApplicationRatings[profile.ID]);
				}

				RaiseItemsEvent(item, null, ContainerItemEventType.Remove);
			}			
			
		} else if (item is DeploymentProfile) {
			// Shared profiles are first detached from every executable, which raises an Unassign
			// event. They are then removed from the container list and a Remove event follows.
			// List removal uses the passed instance itself, not an ID lookup.
			Unassign(item as DeploymentProfile);
			DeploymentProfiles.Remove(item as DeploymentProfile);
			RaiseItemsEvent(item, null, ContainerItemEventType.Remove);
		} else if (item is PersonalUserFile) {
			Unassign(item as PersonalUserFile);
			PersonalUserFiles.Remove(item as PersonalUserFile);
			RaiseItemsEvent(item, null, ContainerItemEventType.Remove);
		} else if (item is LicenseProfile) {
			Unassign(item as LicenseProfile);
			LicenseProfiles.Remove(item as LicenseProfile);
			RaiseItemsEvent(item, null, ContainerItemEventType.Remove);
		} else if (item is ApplicationUsageStatistics) {
			ApplicationUsageStatistics stat = item as ApplicationUsageStatistics;
			// Statistics and ratings are matched only by ApplicationId. A Remove event is raised
			// only when an entry existed.
			if (UsageStatistics.ContainsKey(stat.ApplicationId)) {
				UsageStatistics.Remove(stat.ApplicationId);
				RaiseItemsEvent(item, null, ContainerItemEventType.Remove);
			}
		} else if (item is Rating) {
			Rating r = item as Rating;
			if (ApplicationRatings.ContainsKey (r.ApplicationId)) {
				ApplicationRatings.Remove (r.ApplicationId);
				RaiseItemsEvent (r, null, ContainerItemEventType.Remove);
			}
		}
	}

	/// <summary>
	/// Detaches a shared profile from executables but leaves it in the container's own list. Types
	/// other than the three shared profile kinds are ignored.
	/// </summary>
	private void UnassignItem<T>(T item)
	{
		if (item == null) {
			throw new ArgumentNullException("Item", "Shared item cannot be null.");
		}

		if (item is DeploymentProfile) {
			Unassign(item as DeploymentProfile);
		} else if (item is PersonalUserFile) {
			Unassign(item as PersonalUserFile);
		} else if (item is LicenseProfile) {
			Unassign(item as LicenseProfile);
		}
	}

	public void Add<T>(T item) 
	{
		this.Add(item, UIDispatcher);
	}

	/// <summary>
	/// Dispatcher.Invoke is synchronous, so the item is added by the time this returns. With a null
	/// dispatcher the add runs on the calling thread.
	/// </summary>
	public void Add<T>(T item, System.Windows.Threading.Dispatcher dispatcher) 
	{
		Action action = new Action(() => 
		{
			AddItem(item);
		});

		if (dispatcher != null) {
			dispatcher.Invoke((Delegate)action);
		} else {
			action();
		}
	}

	public void Remove<T>(T item)
	{
		Remove(item, UIDispatcher);
	}

	/// <summary>
	/// Same dispatch rule as Add: synchronous on the dispatcher when one is given, otherwise
	/// inline.
	/// </summary>
	public void Remove<T>(T item, System.Windows.Threading.Dispatcher dispatcher) 
	{
		Action action = new Action(() => 
		{
			RemoveItem(item);
		});

		if (dispatcher != null) {
			dispatcher.Invoke((Delegate)action);
		} else {
			action();
		}
	}

	public void Unassign<T>(T item)
	{
		Unassign(item, UIDispatcher);
	}

	/// <summary>
	/// Same dispatch rule as Add. It only removes references from executables; the profile stays in
	/// the container.
	/// </summary>
	public void Unassign<T>(T item, System.Windows.Threading.Dispatcher dispatcher) 
	{
		Action action = new Action(() => 
		{
			UnassignItem(item);
		});

		if (dispatcher != null) {
			dispatcher.Invoke((Delegate)action);
		} else {
			action();
		}
	}

	/// <summary>
	/// Replays an event payload onto this container. Replace is handled exactly like Add, because
	/// AddReplace decides per item whether to swap or append. Every action reads args.NewItems,
	/// including Remove and Unassign. Any other action does nothing.
	/// </summary>
	public void ProcessArguments (ContainerItemEventArgs args)
	{
		if (args == null) {
			throw new ArgumentNullException("ContainerItemEventArgs", "ContainerItemEventArgs may not be null");
		}

		if (args.Action == ContainerItemEventType.Replace || args.Action == ContainerItemEventType.Add) {
			foreach (object item in args.NewItems) {
				Add(item);
			}
		} else if (args.Action == ContainerItemEventType.Remove) {
			foreach (object item in args.NewItems) {
				Remove(item);
			}
		} else if (args.Action == ContainerItemEventType.Unassign) {
			foreach (object item in args.NewItems) {
				Unassign(item);
			}
		}
	}

	/// <summary>
	/// The Find methods return null when no item has the ID. SingleOrDefault throws if two items
	/// share one.
	/// </summary>
	public Enterprise FindEnterprise(int id) 
	{
		return Enterprises.Where(x => x.ID == id).SingleOrDefault();
	}

	public Category FindCategory(int id) 
	{
		return Categories.Where(x => x.ID == id).SingleOrDefault();
	}

	ICategory IApplicationContainer.FindCategory(int id)
	{
		return FindCategory(id);
	}

	public ApplicationProfile FindApplication(int id) 
	{
		return Applications.Where(x => x.ID == id).SingleOrDefault();
	}

	IApplicationProfile IApplicationContainer.FindApplication(int id)
	{
		return FindApplication(id);
	}

	/// <summary>
	/// Searches executables across all applications by executable ID, not by application ID.
	/// </summary>
	public Executable FindExecutable(int profileId)
	{
		return Executables.Where(x => x.ID == profileId).SingleOrDefault();
	}

	/// <summary>
	/// Returns the single application owning an executable with this ID. It throws if more than one
	/// application has such an executable.
	/// </summary>
	public ApplicationProfile FindApplicationByExecutable(int exeId)
	{
		return Applications.Where(x => x.Executables.Any(e => e.ID == exeId)).SingleOrDefault();
	}

	public PersonalUserFile FindPersonalUserFile(int profileId)
	{
		return PersonalUserFiles.Where(x => x.ID == profileId).SingleOrDefault();
	}

	public LicenseProfile FindLicenseProfile(int profileId)
	{
		return LicenseProfiles.Where(x => x.ID == profileId).SingleOrDefault();
	}

	public DeploymentProfile FindDeploymentProfile(int profileId)
	{
		return DeploymentProfiles.Where(x => x.ID == profileId).SingleOrDefault();
	}

	public IEnumerable<ApplicationProfile> GetApplicationsByCategory(int categoryId)
	{
		return Applications.Where(x => x.Category == categoryId);
	}

	public IEnumerable<ApplicationProfile> GetApplicationsByEnterprise(int enterpriseId)
	{
		// Matches applications where the enterprise is either developer or publisher.
		return Applications.Where(x => x.Developer == enterpriseId | x.Publisher == enterpriseId);
	}

	/// <summary>
	/// Selects the collection from T, accepting either the concrete class or its interface. For
	/// example, GetProfile&lt;ILicenseProfile&gt;(g) searches LicenseProfiles. Any other T throws
	/// ArgumentException, and duplicates on the Guid throw from SingleOrDefault.
	/// </summary>
	public T GetProfile<T> (Guid guid)
	{
		if (typeof(T) == typeof(ApplicationProfile) | typeof(T) == typeof(IApplicationProfile)) {
			IEnumerable<T> items = Applications.Where(profile => profile.Guid == guid).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(DeploymentProfile) | typeof(T) == typeof(IDeploymentProfile)) {
			IEnumerable<T> items = DeploymentProfiles.Where(profile => profile.Guid == guid).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(LicenseProfile) | typeof(T) == typeof(ILicenseProfile)) {
			IEnumerable<T> items = LicenseProfiles.Where(profile => profile.Guid == guid).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(PersonalUserFile) | typeof(T) == typeof(IPersonalUserFile)) {
			IEnumerable<T> items = PersonalUserFiles.Where(profile => profile.Guid == guid).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		}

		throw new ArgumentException("Type", "Specified type is invalid.");
	}

	/// <summary>
	/// Same type switch as the Guid overload, but it also supports Executable and IExecutable,
	/// searched across all applications' executables.
	/// </summary>
	public T GetProfile<T> (int profileId)
	{
		if (typeof(T) == typeof(ApplicationProfile) | typeof(T) == typeof(IApplicationProfile)) {
			IEnumerable<T> items = Applications.Where(profile => profile.ID == profileId).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(DeploymentProfile) | typeof(T) == typeof(IDeploymentProfile)) {
			IEnumerable<T> items = DeploymentProfiles.Where(profile => profile.ID == profileId).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(LicenseProfile) | typeof(T) == typeof(ILicenseProfile)) {
			IEnumerable<T> items = LicenseProfiles.Where(profile => profile.ID == profileId).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(PersonalUserFile) | typeof(T) == typeof(IPersonalUserFile)) {
			IEnumerable<T> items = PersonalUserFiles.Where(profile => profile.ID == profileId).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		} else if (typeof(T) == typeof(Executable) | typeof(T) == typeof(IExecutable)) {
			IEnumerable<T> items = Executables.Where(profile => profile.ID == profileId).Select(profile => (T)(object)profile);
			return items.SingleOrDefault();
		}

		throw new ArgumentException("Specified type is invalid.");
	}

	/// <summary>
	/// Goes through GetProfile, so an unsupported T throws instead of returning false.
	/// </summary>
	public bool HasProfile<T> (Guid guid)
	{
		return (GetProfile<T>(guid) != null);
	}

	/// <summary>
	/// Collects each distinct application whose executables reference the shared item, matched by
	/// ID in the executable's lists. For deployment profiles, an executable whose
	/// DefaultDeploymentProfile is the same instance also counts. The result is sorted by Title and
	/// relies on exe.Container holding an ApplicationProfile, which AddReplace(ApplicationProfile)
	/// sets. Other item types yield an empty list.
	/// </summary>
	public IList GetReferingItems<T>(T item) where T : ItemBase
	{
		if (item == null) {
			throw new ArgumentNullException("Item", "Shared item cannot be null.");
		}

		var result = new List<object>();

		if (item is DeploymentProfile) {
			foreach (var exe in Executables) {
				if (exe.DefaultDeploymentProfile == item) {
					if (!result.Contains(exe.Container)) {
						result.Add(exe.Container);
					}
				} else if (exe.DeploymentProfiles.Where(p => p.ID == item.ID).ToArray().Length > 0)
				{
					if (!result.Contains(exe.Container)) {
						result.Add(exe.Container);
					}
				}
			}
		} else if (item is PersonalUserFile) {
			foreach (var exe in Executables) {
				if (exe.PersonalUserFiles.Where(p => p.ID == item.ID).ToArray().Length > 0)
				{
					if (!result.Contains(exe.Container)) {
						result.Add(exe.Container);
					}
				}
			}
		} else if (item is LicenseProfile) {
			foreach (var exe in Executables) {
				if (exe.LicenseProfiles.Where(p => p.ID == item.ID).ToArray().Length > 0)
				{
					if (!result.Contains(exe.Container)) {
						result.Add(exe.Container);
					}
				}
			}
		}
				
		return result.OrderBy(a => (a as ApplicationProfile).Title).ToList();
	}

	/// <summary>
	/// Matches profiles with == against each executable's DeploymentProfiles, not by ID.
	/// Executables whose ID is -1 are not counted, so a profile referenced only by such an
	/// executable reports false.
	/// </summary>
	public bool IsAssigned(DeploymentProfile item, IEnumerable<Executable> list) 
	{
		foreach (Executable exe in list) {
			foreach (DeploymentProfile profile in exe.DeploymentProfiles) {
				if (profile == item && exe.ID != -1) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Builds, per deployment profile ID, the set of full destination paths that fall under
	/// destinationPath, skipping profiles with IgnoreCleanup set or an empty Destination.
	/// Applications are processed in ascending order of total usage seconds; those without
	/// statistics count as 0. For example, with stats {5: 120s} and applications 5 and 7,
	/// application 7 (0s) comes before 5. A null or whitespace destinationPath throws.
	/// </summary>
	public Dictionary<int, HashSet<string>> GetSortedProfilePathList(string destinationPath) 
	{
		if (String.IsNullOrWhiteSpace(destinationPath))
		{
			throw new ArgumentNullException("destinationPath");
		}

		var result = new Dictionary<int, HashSet<string>>();
		var stat = new Dictionary<int, double>();

		lock (UsageStatistics)
		{
			foreach (KeyValuePair<int, ApplicationUsageStatistics> entry in UsageStatistics)
			{
				// Copies the totals under a lock on the dictionary, so the sort and lookups below
				// read this copy rather than the live dictionary.
				stat.Add(entry.Key, entry.Value.TotalSpan.TotalSeconds);
			}
		}

		lock (Applications)
		{
			foreach (ApplicationProfile app in Applications)
			{
				if (!stat.ContainsKey(app.ID)) {
					stat.Add(app.ID, 0);
				}
			}
		}

		foreach (int profileId in stat.OrderBy(entry => entry.Value).ToDictionary(pair => pair.Key, pair => pair.Value).Keys)
		{	
			// SetVariables and UnsetVariables surround the environment-variable expansion for each
			// profile, and ENVIRONMENT_LOCK keeps that sequence from interleaving with other
			// holders of the lock.
			lock (SharedFunctions.ENVIRONMENT_LOCK)
			{
				ApplicationProfile profile = FindApplication(profileId);
				if (profile != null)
				{
					SharedFunctions.SetVariables(profile);
					foreach (Executable exe in profile.Executables.ToList())
					{
						foreach (DeploymentProfile depProfile in exe.DeploymentProfiles.ToList())
						{
							if (!depProfile.IgnoreCleanup && !String.IsNullOrWhiteSpace(depProfile.Destination))
							{
								string path = Environment.ExpandEnvironmentVariables(depProfile.Destination);
								try
								{
									string p = System.IO.Path.GetFullPath(path);
									// Prefix match is case-insensitive. For example, with
									// destinationPath C:\Apps, a destination that expands to
									// c:\apps\Game\Saves is included, while D:\Game is not.
									if (p.StartsWith(destinationPath, StringComparison.InvariantCultureIgnoreCase) || p == "*.*")
									{
										if (!result.ContainsKey(depProfile.ID))
										{
											result.Add(depProfile.ID, new HashSet<string>());
										}

										if (!result[depProfile.ID].Contains(p))
										{
											result[depProfile.ID].Add(p);
										}
									}
								}
								catch (NotSupportedException)
								{
									// GetFullPath raising NotSupportedException is turned into an
									// ArgumentException naming the expanded path; any other
									// exception propagates unchanged.
									throw new ArgumentException(String.Format("Specified path is invalid : {0}", path));
								}
								catch
								{
									throw;
								}
							}
						}
					}

					SharedFunctions.UnsetVariables(profile);
				}
				else
				{
					Trace.WriteLine("APP_NOT_FOUND");
				}
			}	
		}

		return result;
	}

	/// <summary>
	/// Maps each personal user file ID to the set of its expanded source paths across all
	/// executables. Variables are set for the application and then for each executable before
	/// expansion. Registry entries are kept as the expanded string, while file paths are made
	/// absolute with GetFullPath. A file shared by several executables can collect several distinct
	/// paths.
	/// </summary>
	public Dictionary<int, HashSet<string>> GetPersonalUserFilePathList() 
	{
		var result = new Dictionary<int, HashSet<string>>();

		foreach (ApplicationProfile profile in Applications)
		{
			lock (SharedFunctions.ENVIRONMENT_LOCK)
			{
				SharedFunctions.SetVariables(profile);
				foreach (Executable exe in profile.Executables)
				{
					SharedFunctions.SetVariables(exe);

					foreach (PersonalUserFile file in exe.PersonalUserFiles)
					{
						if (!String.IsNullOrWhiteSpace(file.SourcePath))
						{
							string path = Environment.ExpandEnvironmentVariables(file.SourcePath);
							try
							{
								string p = null;
								if (file.IsRegistry)
								{
									p = path;
								}
								else
								{
									p = System.IO.Path.GetFullPath(path);
								}

								if (!result.ContainsKey(file.ID))
								{
									result.Add(file.ID, new HashSet<string>());
								}

								if (!result[file.ID].Contains(p))
								{
									result[file.ID].Add(p);
								}
							}
							catch (NotSupportedException)
							{
								throw new ArgumentException(String.Format("Specified path is invalid : {0}", path));
							}
							catch
							{
								throw;
							}
						}
					}

					SharedFunctions.UnsetVariables(exe);
				}

				SharedFunctions.UnsetVariables(profile);
			}		 
		}

		return result;
	}

	/// <summary>
	/// Case-insensitive name clash check within the collection chosen by T, skipping the item whose
	/// ID equals ignoreId. For example, renaming profile 4 to "default" returns false if only
	/// profile 4 is named "Default". Unlisted types always return false.
	/// </summary>
	public bool NamedSharedProfileExists<T>(string name, int ignoreId)
	{
		if (typeof(T) == typeof(PersonalUserFile)) {
			lock (PersonalUserFiles) {
				foreach (var profile in PersonalUserFiles) {
					if (String.Compare(name, profile.Name, true) == 0 && ignoreId != profile.ID) {
						return true;
					}
				}
			}
		}

		if (typeof(T) == typeof(LicenseProfile)) {
			lock (LicenseProfiles) {
				foreach (var profile in LicenseProfiles) {
					if (String.Compare(name, profile.Name, true) == 0 && ignoreId != profile.ID) {
						return true;
					}
				}
			}
		}

		if (typeof(T) == typeof(DeploymentProfile)) {
			lock (DeploymentProfiles) {
				foreach (var profile in DeploymentProfiles) {
					if (String.Compare(name, profile.Name, true) == 0 && ignoreId != profile.ID) {
						return true;
					}
				}
			}
		}

		if (typeof(T) == typeof(Enterprise)) {
			lock (Enterprises) {
				foreach (var profile in Enterprises) {
					if (String.Compare(name, profile.Name, true) == 0 && ignoreId != profile.ID) {
						return true;
					}
				}
			}
		}

		if (typeof(T) == typeof(Category)) {
			lock (Enterprises) {
				foreach (var profile in Categories) {
					if (String.Compare(name, profile.Name, true) == 0 && ignoreId != profile.ID) {
						return true;
					}
				}
			}
		}

		return false;
	}
		
	/// <summary>
	/// Registers the executables' shared profiles first, so the container lists and any executable
	/// lists with matching IDs hold these instances. Then it swaps or appends the application by ID
	/// and attaches it to its category. ToArray snapshots each list because the AddReplace calls
	/// replace entries in executable lists.
	/// </summary>
	private void AddReplace(ApplicationProfile profile)
	{
		foreach (Executable exe in profile.Executables.ToArray())
		{
            // Points each executable back at its owning application; GetReferingItems reads this
            // link.
            exe.Container = profile;

			foreach (DeploymentProfile depProfile in exe.DeploymentProfiles.ToArray())
			{
				AddReplace(depProfile);
			}

			foreach (PersonalUserFile personalFile in exe.PersonalUserFiles.ToArray())
			{
				AddReplace(personalFile);
			}

			foreach (LicenseProfile license in exe.LicenseProfiles.ToArray())
			{
				AddReplace(license);
			}
		}

        ApplicationProfile pf = FindApplication(profile.ID);
		if (pf != null)
		{
			Applications.Replace(pf, profile);
			RaiseItemsEvent(profile, pf, ContainerItemEventType.Replace);
		}
		else
		{
			Applications.Add(profile);
			RaiseItemsEvent(profile, null, ContainerItemEventType.Add);
		}

		// When no category matches profile.Category, Container is left as it was.
		Category cat = FindCategory(profile.Category);
		if (cat != null) {
			profile.Container = cat;
			cat.Refresh();
		}
	}

	/// <summary>
	/// Swaps every same-ID entry in every executable's list for the new instance. It also moves
	/// DefaultDeploymentProfile when it pointed at a swapped entry, then swaps or appends in
	/// DeploymentProfiles and raises Replace or Add accordingly.
	/// </summary>
	private void AddReplace(DeploymentProfile profile)
	{
		foreach (Executable exe in Executables)
		{
			var replaceable = exe.DeploymentProfiles.Where(p => p.ID == profile.ID).ToArray();

			if (replaceable.Length > 0)
			{				
				foreach (DeploymentProfile p in replaceable)
				{
					if (exe.DefaultDeploymentProfile == p)
					{
						exe.DefaultDeploymentProfile = profile;
					}

					exe.DeploymentProfiles.Replace(p, profile);

				}				
			}
		}

		DeploymentProfile pf = FindDeploymentProfile(profile.ID);
		if (pf != null)
		{
			DeploymentProfiles.Replace(pf, profile);
			RaiseItemsEvent(profile, pf, ContainerItemEventType.Replace);
		}
		else
		{
			DeploymentProfiles.Add(profile);
			RaiseItemsEvent(profile, null, ContainerItemEventType.Add);
		}
	}

	/// <summary>
	/// Same ID-based swap as for deployment profiles, without a default slot to update.
	/// </summary>
	private void AddReplace(PersonalUserFile profile)
	{		
		foreach (Executable exe in Executables)
		{
			var replaceable = exe.PersonalUserFiles.Where(p => p.ID == profile.ID).ToArray();

			if (replaceable.Length > 0)
			{
				foreach (PersonalUserFile p in replaceable)
				{					
					exe.PersonalUserFiles.Replace(p, profile);;
				}
			}
		}

		PersonalUserFile pf = FindPersonalUserFile(profile.ID);
		if (pf != null)
		{
			PersonalUserFiles.Replace(pf, profile);
			RaiseItemsEvent(profile, pf, ContainerItemEventType.Replace);
		}
		else
		{
			PersonalUserFiles.Add(profile);
			RaiseItemsEvent(profile, null, ContainerItemEventType.Add);
		}
	}

	private void AddReplace(LicenseProfile profile)
	{
		foreach (Executable exe in Executables)
		{
			var replaceable = exe.LicenseProfiles.Where(p => p.ID == profile.ID).ToArray();

			if (replaceable.Length > 0)
			{
				foreach (LicenseProfile p in replaceable)
				{					
					exe.LicenseProfiles.Replace(p, profile);
				}
			}
		}

		LicenseProfile pf = FindLicenseProfile(profile.ID);
		if (pf != null)
		{
			LicenseProfiles.Replace(pf, profile);
			RaiseItemsEvent(profile, pf, ContainerItemEventType.Replace);
		}
		else
		{
			LicenseProfiles.Add(profile);
			RaiseItemsEvent(profile, null, ContainerItemEventType.Add);
		}
	}

	/// <summary>
	/// Links the category to its parent, found by ParentID, and to this container. It re-points
	/// applications whose Category equals this ID at the new instance, then swaps or appends it.
	/// The parent is refreshed last, after the category is in the collection; with no parent found,
	/// Container is null.
	/// </summary>
	private void AddReplace(Category profile)
	{
		Category pf = FindCategory(profile.ID);
		Category parent = FindCategory(profile.ParentID);

		profile.ParentContainer = this;
		profile.Container = parent;
		profile.Refresh();

		foreach (var app in GetApplicationsByCategory(profile.ID))
		{
			app.Container = profile;
		}

		if (pf != null)
		{
			Categories.Replace(pf, profile);
			RaiseItemsEvent(profile, pf, ContainerItemEventType.Replace);
		}
		else
		{
			Categories.Add(profile);
			RaiseItemsEvent(profile, null, ContainerItemEventType.Add);
		}
		if (parent != null) {
			parent.Refresh();
		}
	}

	/// <summary>
	/// One rating per application: an existing entry for the same ApplicationId is overwritten and
	/// reported as Replace with the old rating.
	/// </summary>
	private void AddReplace(Rating rating)
	{
		if (ApplicationRatings.ContainsKey(rating.ApplicationId)) {
			Rating old = ApplicationRatings[rating.ApplicationId];
			ApplicationRatings[rating.ApplicationId] = rating;
			RaiseItemsEvent(rating, old, ContainerItemEventType.Replace);
		} else {
			ApplicationRatings.Add(rating.ApplicationId, rating);
			RaiseItemsEvent(rating, null, ContainerItemEventType.Add);
		}
	}

	private void AddReplace(ApplicationUsageStatistics stat)
	{
		if (UsageStatistics.ContainsKey(stat.ApplicationId)) {
			ApplicationUsageStatistics old = UsageStatistics[stat.ApplicationId];
			UsageStatistics[stat.ApplicationId] = stat;
			RaiseItemsEvent(stat, old, ContainerItemEventType.Replace);
		} else {
			UsageStatistics.Add(stat.ApplicationId, stat);
			RaiseItemsEvent(stat, null, ContainerItemEventType.Add);
		}
	}

	/// <summary>
	/// Enterprises are swapped by ID; Developer and Publisher on applications store IDs, so they
	/// need no rewiring here.
	/// </summary>
	private void AddReplace(Enterprise enterprise)
	{
		Enterprise old = FindEnterprise(enterprise.ID);

		if (old != null) {
			Enterprises.Replace(old, enterprise);
			RaiseItemsEvent(enterprise, old, ContainerItemEventType.Replace);
		} else {
			Enterprises.Add(enterprise);
			RaiseItemsEvent(enterprise, null, ContainerItemEventType.Add);
		}
	}

	/// <summary>
	/// Removes every same-ID entry from each executable, clearing DefaultDeploymentProfile when it
	/// was one of them. The Unassign event is raised even if nothing referenced the profile.
	/// </summary>
	private void Unassign(DeploymentProfile profile)
	{
		foreach (Executable exe in Executables)
		{					
			foreach (DeploymentProfile p in exe.DeploymentProfiles.Where(x => x.ID == profile.ID).ToArray())
			{				
				if (exe.DefaultDeploymentProfile == p)
				{
					exe.DefaultDeploymentProfile = null;
				}

				exe.DeploymentProfiles.Remove(p);
			}
			
		}

		RaiseItemsEvent(profile, null, ContainerItemEventType.Unassign);
	}

	private void Unassign(LicenseProfile profile) 
	{
		foreach (Executable exe in Executables)
		{					
			foreach (LicenseProfile p in exe.LicenseProfiles.Where(x => x.ID == profile.ID).ToArray())
			{								
				exe.LicenseProfiles.Remove(p);
			}

		}

		RaiseItemsEvent(profile, null, ContainerItemEventType.Unassign);
	}
		
	private void Unassign(PersonalUserFile profile) 
	{
		foreach (Executable exe in Executables)
		{					
			foreach (PersonalUserFile p in exe.PersonalUserFiles.Where(x => x.ID == profile.ID).ToArray())
			{								
				exe.PersonalUserFiles.Remove(p);
			}

		}

		RaiseItemsEvent(profile, null, ContainerItemEventType.Unassign);
	}

	public override void Restruct()
	{
		this.Restruct(false);
	}

	/// <summary>
	/// With removeVirtual set, categories and applications with ID 0 or below are removed first,
	/// through the dispatcher-aware Remove. Categories are then re-linked and refreshed in
	/// descending ParentID order. Finally each application's Container is reset from its Category
	/// ID, becoming null when no category matches.
	/// </summary>
	public void Restruct(bool removeVirtual = false) 
	{
		if (removeVirtual) {
			foreach (var category in Categories.Where(c => c.ID <= 0).ToArray()) {
				Remove(category);
			}

			foreach (var app in Applications.Where(app => app.ID <= 0).ToArray()) {
				Remove(app);
			}
		}

		foreach (var c in Categories.OrderByDescending(c => c.ParentID)) {
			c.ParentContainer = this;
			c.Refresh();
		}

		foreach (var app in Applications) {
			app.Container = FindCategory(app.Category);
		}
	}

    public override void Refresh()
    {
		// ToList takes a snapshot of the ordered categories before refreshing each one.
		foreach (var c in Categories.OrderByDescending(c => c.ParentID).ToList()) {
			c.Refresh();
		}
    }
	[OnDeserializing]
	private void OnDeserializing (StreamingContext streamingContext)
	{
	}

	/// <summary>
	/// Excluded from serialization, so after deserialization this field is null until the
	/// LicenseProfiles getter recreates it empty.
	/// </summary>
	[NonSerialized]
	private ObservableCollection<LicenseProfile> licenseProfiles;

	private Dictionary<int, Rating> applicationRatings;
	private Dictionary<int, ApplicationUsageStatistics> usageStattisitcs;
	private ObservableCollection<Enterprise> enterprises;
	private ObservableCollection<Category> categories;
	private ObservableCollection<ApplicationProfile> applications;
	private ObservableCollection<DeploymentProfile> deploymentProfiles;
	private ObservableCollection<PersonalUserFile> personalUserFiles;
}
}
