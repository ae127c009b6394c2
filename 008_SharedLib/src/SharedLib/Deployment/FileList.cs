using System;
using System.Collections.Generic;
using CoreLib.Common;
using System.Xml.Serialization;
using SharedLib;
using CoreLib.Serialization;
using System.Text;

namespace SharedLib.Deployment
{
	[Serializable]
	public class FileList:ItemBase
	{
		
		public string ExcludeFiles
		{
			get
			{
				return this.excludeFiles;
			}
			set
			{
				this.excludeFiles = value;
				base.RaisePropertyChanged("ExcludeFiles");
			}
		}

		public string ExcludeDirectories
		{
			get
			{
				return this.excludeDirs;
			}
			set
			{
				this.excludeDirs = value;
				base.RaisePropertyChanged("ExcludeDirectories");
			}
		}

		public string IncludeFiles
		{
			get
			{
				return this.includeFiles;
			}
			set
			{
				this.includeFiles = value;
				base.RaisePropertyChanged("IncludeFiles");
			}
		}

		public string IncludeDirectories
		{
			get
			{
				return this.includeDirs;
			}
			set
			{
				this.includeDirs = value;
				base.RaisePropertyChanged("IncludeDirectories");
			}
		}

		public string TrashFiles
		{
			get
			{
				return this.trashFiles;
			}
			set
			{
				this.trashFiles = value;
				base.RaisePropertyChanged("TrashFiles");
			}
		}

		public string TrashDirectories
		{
			get
			{
				return this.trashDirs;
			}
			set
			{
				this.trashDirs = value;
				base.RaisePropertyChanged("TrashDirectories");
			}
		}

		public string FileFilter
		{
			get
			{
				return this.ToFilter(IncludeFiles, true) + this.ToFilter(ExcludeFiles, false);
			}
		}

		public string DirectoryFilter
		{
			get
			{
				return this.ToFilter(IncludeDirectories, true) + this.ToFilter(ExcludeDirectories, false);
			}
		}

		public virtual bool IncludeSubDirectories
		{
			get
			{
				return this.includeSubDirectoreis;
			}
			set
			{
				this.includeSubDirectoreis = value;
				base.RaisePropertyChanged("IncludeSubDirectories");
			}
		}

		private string ToFilter(string filter,bool inclusion)
		{
			var sb = new StringBuilder ();
			if (!string.IsNullOrWhiteSpace (filter)) {
				string op = inclusion ? "+" : "-";
				var arr = filter.Split(";".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
				foreach (var val in arr) {
					if (!string.IsNullOrWhiteSpace (val)) {
						var f = CoreLib.Wildcard.WildcardToRegex (val);
						if (!f.EndsWith(";")) {
							f += ";";
						}
						sb.Append (op + f);

					}
				}
			}
			return sb.ToString ();
		}

		public static FileList FromFileList(FileList list)
		{
			if (list != null) {
				return new FileList {
					ExcludeFiles = list.ExcludeFiles,
					IncludeFiles = list.IncludeFiles,
					ExcludeDirectories = list.ExcludeDirectories,
					IncludeDirectories = list.IncludeDirectories,
					TrashFiles = list.TrashFiles,
					TrashDirectories = list.TrashDirectories,
					IncludeSubDirectories = list.IncludeSubDirectories
				};
			}
			else
			{
				throw new System.ArgumentNullException("List","File list cannot be null.");
			}
		}

		private string includeFiles;
		private string excludeFiles;
		private string includeDirs;
		private string excludeDirs;
		private string trashFiles;
		private string trashDirs;
		private bool includeSubDirectoreis = true;
	}
}
