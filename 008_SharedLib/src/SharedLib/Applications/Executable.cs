/*
 * Builds on the settings stored in ExecutableBase. It creates a template for new entries, builds
 * an unstarted Process from the path, working directory and arguments after expanding environment
 * variables under a shared lock, and zeroes IDs and re-points container references after a copy.
 * It also looks up, removes and replaces personal user files, deployment profiles and license
 * profiles, matching them by ID. FindReferenceCopy is the lookup behind IsItemAssigned, which
 * ReplaceReferences uses before each ReplaceReference call. Clone makes a whole-object copy and
 * then copies the image bytes and license profiles again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreLib;
using ServerQueryLib;

namespace SharedLib.Applications
{
    [Serializable()]
    public class Executable : ExecutableBase, IExecutable
    {
        /// <summary>
        /// Gives the concrete DefaultDeploymentProfile to callers that hold this object as
        /// IExecutable.
        /// </summary>
        IDeploymentProfile IExecutable.DefaultDeploymentProfile
        {
            get { return this.DefaultDeploymentProfile; }
        }

        /// <summary>
        /// Starting values for a new entry: initialized, launched automatically, child processes
        /// monitored, accessible, and shown with a placeholder caption.
        /// </summary>
        public static Executable GetTemplate()
        {
            Executable result = new Executable
            {
                IsInitialized = true,
                AutoLaunch = true
            };

            result.VisualOptions.Caption = "New executable";
            result.MonitorChildren = true;
            result.VisualOptions.Accessible = true;

            return result;
        }

        /// <summary>
        /// Sets query protocol for all currently stored servers. New servers and servers that are stored later are not modified by this method.
        /// </summary>
        public void SetServerType()
        {
            // Each server's protocol is taken from the executable-wide GameServerType through that
            // server's own mapping, so changing GameServerType later needs another call.
            foreach (var gameServer in this.GameServers)
            {
                gameServer.Protocol = gameServer.GetQueryProtocolType(this.GameServerType);
            }
        }

        /// <summary>
        /// Extracts a process defined by current profile.
        /// </summary>
        public Process GetProcessForExecutable(IApplicationProfile application)
        {
            // A null profile falls to the else branch and raises NullReferenceException; nothing
            // is set or locked in that case.
            if (application != null)
            {
                // The lock covers the SetVariables calls, the three expansions and UnsetVariables,
                // so threads that share ENVIRONMENT_LOCK cannot interleave these steps.
                lock (SharedFunctions.ENVIRONMENT_LOCK)
                {
                    SharedFunctions.SetVariables(application);
                    SharedFunctions.SetVariables(this);

                    // Blank or whitespace settings stay String.Empty, so StartInfo is always given
                    // non-null strings.
                    String executablePath = String.Empty, workingDirectory = String.Empty, arguments = String.Empty;

                    if (!String.IsNullOrWhiteSpace(this.ExecutablePath))
                    {
                        executablePath = Environment.ExpandEnvironmentVariables(this.ExecutablePath);
                    }

                    if (!String.IsNullOrWhiteSpace(this.WorkingDirectory))
                    {
                        workingDirectory = Environment.ExpandEnvironmentVariables(this.WorkingDirectory);
                    }
                    if (!String.IsNullOrWhiteSpace(this.Arguments))
                    {
                        arguments = Environment.ExpandEnvironmentVariables(this.Arguments);
                    }

                    var process = new Process();
                    process.StartInfo.FileName = executablePath;
                    process.StartInfo.WorkingDirectory = workingDirectory;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.WindowStyle = WindowStyle;
                    // CreateNoWindow only has an effect when UseShellExecute is false, which is
                    // why it is set just for the Hidden style after this line.
                    process.StartInfo.UseShellExecute = false;
                    if (this.WindowStyle == ProcessWindowStyle.Hidden)
                    {
                        process.StartInfo.CreateNoWindow = true;
                    }

                    // All three values are expanded by this point, so the variables set for this
                    // executable are removed before the lock is released.
                    SharedFunctions.UnsetVariables(this);

                    // The process has not been started; the caller starts it and owns its
                    // lifetime.
                    return process;
                }
            }
            else
            {
                throw new NullReferenceException("Application profile cannot be null.");

            }
        }
        /// <summary>
        /// Resets current object ID to 0 for this instance and all it's references.
        /// </summary>
        public void Reset()
        {
            // Set container references after cloning.
            this.VisualOptions.Container = this;
            // Only the executable, its visual options, tasks, virtual images and game servers get
            // ID 0. Personal user files, deployment profiles and license profiles keep their IDs.
            this.VisualOptions.ID = 0;
            this.ID = 0;

            foreach (var task in this.Tasks)
            {
                task.Container = this;
                task.ID = 0;
            }
            foreach (var image in this.VirtualImages)
            {
                image.ID = 0;
                image.Container = this;
            }

            foreach (var gameServer in this.GameServers)
            {
                gameServer.ID = 0;
                gameServer.Container = this;
            }
        }
        /// <summary>
        /// Determines if specific item is assigned to this instance.
        /// </summary>
        public Boolean IsItemAssigned<T>(T item) where T : ItemBase
        {
            // True when an item of the same kind with the same ID is held here. It is always false
            // for item types other than the three FindReferenceCopy handles.
            return this.FindReferenceCopy<T>(item) != null;
        }
        /// <summary>
        /// Finds reference copy of specific item that is currently present in this instance.
        /// </summary>
        public T FindReferenceCopy<T>(T reference) where T : ItemBase
        {
            // Matches by ID only, not by object identity, and returns the first match in
            // collection order. Any item type other than the three handled below gives default(T),
            // which is null.
            T result = default(T);
            if (reference == null)
            {
                throw new NullReferenceException("Item cannot be null.");
            }
            else if (reference is SharedLib.Applications.PersonalUserFile)
            {
                // Each branch locks the collection instance it reads, and the Remove and Replace
                // methods lock the same instance.
                lock (this.PersonalUserFiles)
                {
                    foreach (var file in this.PersonalUserFiles)
                    {
                        if (file.ID == reference.ID)
                        {
                            result = file as T;
                            break;
                        }
                    }
                }
            }
            else if (reference is SharedLib.Deployment.DeploymentProfile)
            {
                lock (this.DeploymentProfiles)
                {
                    foreach (var profile in this.DeploymentProfiles)
                    {
                        if (profile.ID == reference.ID)
                        {
                            result = profile as T;
                            break;
                        }

                    }
                    // Check default profile as well.
                    if (this.DefaultDeploymentProfile != null && this.DefaultDeploymentProfile.ID == reference.ID)
                    {
                        result = this.DefaultDeploymentProfile as T;
                    }
                }
            }
            else if (reference is SharedLib.Applications.LicenseProfile)
            {
                lock (this.LicenseProfiles)
                {
                    foreach (var profile in this.LicenseProfiles)
                    {
                        if (profile.ID == reference.ID)
                        {
                            result = profile as T;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Removes references to specific item that are currently present in this instance.
        /// </summary>
        public void RemoveReference<T>(T reference) where T : ItemBase
        {
            if (reference == null)
            {
                throw new NullReferenceException("Item cannot be null.");
            }
            else if (reference is SharedLib.Applications.PersonalUserFile)
            {
                lock (this.PersonalUserFiles)
                {
                    // ToArray takes a snapshot, so Remove does not change the sequence being
                    // enumerated. Every entry with the ID is removed, not only the first.
                    foreach (var file in this.PersonalUserFiles.ToArray())
                    {
                        if (file.ID == reference.ID)
                        {
                            this.PersonalUserFiles.Remove(file);
                        }
                    }
                }
            }
            else if (reference is SharedLib.Deployment.DeploymentProfile)
            {
                lock (this.DeploymentProfiles)
                {
                    foreach (var profile in this.DeploymentProfiles.ToArray())
                    {
                        if (profile.ID == reference.ID)
                        {
                            this.DeploymentProfiles.Remove(profile);
                        }
                    }

                    // The default profile slot is cleared as well when its ID matches, so the
                    // removed profile is no longer referenced from either place.
                    if (this.DefaultDeploymentProfile != null && this.DefaultDeploymentProfile.ID == reference.ID)
                    {
                        this.DefaultDeploymentProfile = null;
                    }
                }
            }
            else if (reference is SharedLib.Applications.LicenseProfile)
            {
                lock (this.LicenseProfiles)
                {
                    foreach (var profile in this.LicenseProfiles.ToArray())
                    {
                        if (profile.ID == reference.ID)
                        {
                            this.LicenseProfiles.Remove(profile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces references to specific item that are currently present in this instance.
        /// </summary>
        public void ReplaceReference<T>(T reference) where T : ItemBase
        {
            if (reference == null)
            {
                throw new NullReferenceException("Item cannot be null.");
            }
            else if (reference is SharedLib.Applications.PersonalUserFile)
            {
                lock (this.PersonalUserFiles)
                {
                    foreach (var file in this.PersonalUserFiles.ToArray())
                    {
                        if (file.ID == reference.ID)
                        {
                            // Every entry with the same ID is swapped for the given instance; when
                            // there is no match, nothing is added.
                            this.PersonalUserFiles.Replace(file, reference as SharedLib.Applications.PersonalUserFile);
                        }
                    }
                }
            }
            else if (reference is SharedLib.Deployment.DeploymentProfile)
            {
                lock (this.DeploymentProfiles)
                {
                    foreach (var profile in this.DeploymentProfiles.ToArray())
                    {
                        if (profile.ID == reference.ID)
                        {
                            this.DeploymentProfiles.Replace(profile, reference as SharedLib.Deployment.DeploymentProfile);
                        }
                    }

                    if (this.DefaultDeploymentProfile != null && this.DefaultDeploymentProfile.ID == reference.ID)
                    {
                        // The default slot receives the same new instance, so it stays consistent
                        // with the list.
                        this.DefaultDeploymentProfile = reference as SharedLib.Deployment.DeploymentProfile;
                    }
                }
            }
            else if (reference is SharedLib.Applications.LicenseProfile)
            {
                lock (this.LicenseProfiles)
                {
                    foreach (var profile in this.LicenseProfiles.ToArray())
                    {
                        if (profile.ID == reference.ID)
                        {
                            this.LicenseProfiles.Replace(profile, reference as SharedLib.Applications.LicenseProfile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces references that are currently present in this instance with references that are currently present in another instance.
        /// </summary>
        public void ReplaceReferences(Executable source)
        {
            // For each item in source that has a same-ID counterpart here, the counterpart is
            // swapped for source's instance, so both executables then hold the same object. Items
            // found only in source are not added, and items found only here are kept.
            if (source == null)
            {
                throw new NullReferenceException("Executable cannot be null.");
            }
            else if (source.Equals(this))
            {
                throw new ArgumentException("Executable cannot be self instance.");
            }
            else
            {
                foreach (var file in source.PersonalUserFiles)
                {
                    if (this.IsItemAssigned(file))
                    {
                        this.ReplaceReference(file);
                    }
                }
                foreach (var licensedProfile in source.LicenseProfiles)
                {
                    if (this.IsItemAssigned(licensedProfile))
                    {
                        this.ReplaceReference(licensedProfile);
                    }
                }
                foreach (var deploymentProfile in source.DeploymentProfiles)
                {
                    if (this.IsItemAssigned(deploymentProfile))
                    {
                        this.ReplaceReference(deploymentProfile);
                    }
                }
            }
        }
        /// <summary>
        /// Clones current instance.
        /// </summary>
        /// <remarks>
        /// This clone operation also copies array of all image bytes which is significantly slow and may eat up to 8 mb of ram.
        /// </remarks>
        public Executable Clone()
        {
            return Executable.Clone(this);
        }

        /// <summary>
        /// Clones provided instance.
        /// </summary>
        /// <param name="profile">Instance to clone.</param>
        /// <remarks>
        /// This clone operation also copies array of all image bytes which is significantly slow and may eat up to 8 mb of ram.
        /// </remarks>
        /// <returns>Cloned profile.</returns>
        public static Executable Clone(Executable profile)
        {
            if (profile != null)
            {
                // The image bytes and license profiles are copied again after the whole-object
                // clone. The image bytes are cloned on their own, and the license list is rebuilt
                // from each profile's Clone.
                var result = ObjectCopier.Clone(profile);

                if (profile.VisualOptions.ImageData != null)
                {
                    result.VisualOptions.ImageData = ObjectCopier.Clone(profile.VisualOptions.ImageData);
                }

                // The list is emptied first, so the result holds exactly one clone per source
                // profile, in the source order.
                result.LicenseProfiles.Clear();

                foreach (var licenseProfile in profile.LicenseProfiles)
                {
                    result.LicenseProfiles.Add(licenseProfile.Clone());
                }

                return result;
            }
            else
            {
                throw new NullReferenceException("Executable cannot be null.");
            }
        }
    }
}
