namespace CyClone.Core
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Security.AccessControl;
	using System.Text;
	using System.Text.RegularExpressions;
	using Win32API.Modules;
	using System.Runtime.InteropServices;
	using Win32API.Headers.Shlobj.Defenitions;
	using Win32API.Headers.Shell32.Enumerations;

	/// <summary>
	/// Class cyPath.
	/// </summary>
	public static class cyPath
	{
		/// <summary>
		/// Gets the destination path.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="ArgumentNullException">System.ArgumentNullException
		/// or
		/// System.ArgumentNullException</exception>
		public static string GetDestinationPath ( string source, string destination )
		{
			if( String.IsNullOrEmpty ( destination ) ) {
				throw new ArgumentNullException ( "Destination", "Destination Path may not be null or empty." );
			}

			if( Path.IsPathRooted ( destination ) ) {
				destination = destination.Remove ( 0, Path.GetPathRoot ( destination ).Length ).TrimStart ( Path.DirectorySeparatorChar );
			}

			Path.GetFullPath ( destination );
			return Path.Combine ( source, destination );
		}

		/// <summary>
		/// Determines whether the string is a unc path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if string is unc path; otherwise, <c>false</c>.</returns>
		public static bool IsUncPath ( string path )
		{
			return Shlwapi.PathIsUNC ( path );
		}

		/// <summary>
		/// Determines whether is unc UNC server share the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if is unc; otherwise, <c>false</c>.</returns>
		public static  bool IsUncUNCServerShare ( string path )
		{
			return Shlwapi.PathIsUNCServerShare ( path );
		}

		/// <summary>
		/// Checks if drive letter string is correctly formated.
		/// </summary>
		/// <param name="letter">The letter.</param>
		/// <returns>
		///   <c>true</c> if [is valid drive letter] [the specified letter]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsValidDriveLetter ( string letter )
		{
			Regex driveLetterRegex = new Regex ( "^[a-zA-Z]:$" );
			Regex driveRootRegex = new Regex ( @"^[a-zA-Z]:\\$" );

			return driveLetterRegex.IsMatch ( letter ) | driveRootRegex.IsMatch ( letter );
		}

		/// <summary>
		/// Determines whether the specified path is a directory path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		///   <c>true</c> if [is directory path] [the specified path]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsDirectoryPath ( string path )
		{
			return Path.IsPathRooted ( path ) & IsDirectoryPresent ( path );
		}

		/// <summary>
		/// Determines whether the specified path contains a directory.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		///   <c>true</c> if [is directory present] [the specified path]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsDirectoryPresent ( string path )
		{
			try {
				if( Path.GetDirectoryName ( path ) != null ) {
					return true;
				}
				return false;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Determines whether the specified path is root path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		///   <c>true</c> if [is root path] [the specified path]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsRootPath ( string path )
		{
			return Shlwapi.PathIsRoot ( path );
		}

		/// <summary>
		/// Converts to windows UNC fileName.
		/// </summary>
		/// <param name="fileName">Normal Name of the file.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="ArgumentException">File Name may not be null or empty.</exception>
		public static string ToUNCFileName ( string fileName )
		{
			if( String.IsNullOrWhiteSpace ( fileName ) )
				throw new ArgumentException ( "File Name may not be null or empty." );

			if (fileName.StartsWith("\\\\"))
				return fileName.Remove ( 0, 2 ).Insert ( 0, "UNC\\" );

			return fileName;
		}

		/// <summary>
		/// Convert Windows formatted UNC fileName to normal formatted UNC fileName
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>System.String.</returns>
		public static string ToNormalName ( string fileName )
		{
			if( fileName.StartsWith ( "UNC\\", StringComparison.InvariantCultureIgnoreCase ) ) {
				return fileName.Replace ( "UNC\\", @"\\" );
			}

			return fileName;
		}

		/// <summary>
		/// Determines whether the string is in the normal UNC path format.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if [is normal UNC path] [the specified path]; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.NullReferenceException">Path may not be null or empty</exception>
		public static bool IsNormalUNCPath ( string path )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				throw new NullReferenceException ( "Path may not be null or empty" );
			}

			return path.StartsWith ( @"\\", StringComparison.InvariantCultureIgnoreCase );
		}

		/// <summary>
		/// Determines whether the string is in the windows UNC path format.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if [is windows UNC path] [the specified path]; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.NullReferenceException">Path may not be null or empty</exception>
		public static bool IsWindowsUncPath ( string path )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				throw new NullReferenceException ( "Path may not be null or empty" );
			}

			return path.StartsWith ( "UNC\\", StringComparison.InvariantCultureIgnoreCase );
		}

		/// <summary>
		/// Determines whether is unc share the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if is unc share the specified path; otherwise, <c>false</c>.</returns>
		public static bool IsUncShare ( string path )
		{
			return Shlwapi.PathIsUNCServerShare ( path ) & !Shlwapi.PathIsUNCServer ( path );
		}

		/// <summary>
		/// Determines if the path is valid for dragdrop.
		/// </summary>
		/// <param name="path">The file or directory path.</param>
		/// <param name="remoteOnly">only remote http like paths are allowed.</param>
		/// <returns><c>true</c> if [is path valid for source] [the specified path]; otherwise, <c>false</c>.</returns>
		public static bool IsPathValidForSource ( string path, bool remoteOnly = false )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				return false;
			}

			bool endsWithSep = path.EndsWith ( Path.DirectorySeparatorChar.ToString () );
			bool isPathRooted = Path.IsPathRooted ( path );
			bool isDirectoryPath = IsDirectoryPath ( path );
			bool validDriveName = IsValidDriveLetter ( path );
			bool isUNCServerShare = IsUncUNCServerShare ( path ) | IsUncPath ( path );
			bool isDirectoryPresent = cyPath.IsDirectoryPresent ( path );
			bool isRootPath = IsRootPath ( path );

			if( endsWithSep & isUNCServerShare ) return false;

			if( ( !isDirectoryPresent & !endsWithSep & validDriveName ) | ( remoteOnly & !isUNCServerShare ) ) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether [is valid filename] [the specified path].
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns><c>true</c> if [is valid filename] [the specified path]; otherwise, <c>false</c>.</returns>
		/// <remarks>http://stackoverflow.com/questions/5852168/determine-if-a-string-is-a-valid-windows-filename</remarks>
		public static bool IsValidFilename ( string path )
		{
			if( string.IsNullOrEmpty ( path ) ) {
				return false;
			}

			try {
				var directorypath = Path.GetDirectoryName ( path );
				var filename = Path.GetFileName ( path );

				if( !string.IsNullOrEmpty ( directorypath ) && directorypath.IndexOfAny ( Path.GetInvalidPathChars () ) >= 0 ) {
					return false;
				}

				if( string.IsNullOrEmpty ( filename ) || filename.IndexOfAny ( Path.GetInvalidFileNameChars () ) >= 0 ) {
					return false;
				}

				if( !string.IsNullOrEmpty ( directorypath ) && !string.IsNullOrEmpty ( Path.GetFileName ( directorypath ) ) ) {
					return IsValidFilename ( directorypath );
				}
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Redirects the special folder.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="path">The path.</param>
		/// <param name="restore">if set to <c>true</c> [restore].</param>
		public static void RedirectSpecialFolder ( Environment.SpecialFolder knownFolderType, string path, bool restore = false )
		{
			if( restore ) {
				path = GetSpecialFolderPath ( knownFolderType, SHGFP.SHGFP_TYPE_DEFAULT );
			}

			SetSpecialFolderPath ( knownFolderType, path );
			Shell32.SHFlushSFCache ();
		}

		/// <summary>
		/// Redirects the special folder.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="path">The path.</param>
		/// <param name="restore">if set to <c>true</c> [restore].</param>
		public static void RedirectSpecialFolder( Guid knownFolderType, string path, bool restore = false)
		{
			if( restore ) {
				path = GetSpecialFolderPath( knownFolderType, KF_FLAG.KF_FLAG_DEFAULT_PATH );
			}

			SetSpecialFolderPath( knownFolderType, path );
			Shell32.SHFlushSFCache ();
		}

		/// <summary>
		/// Sets the special folder path.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="path">The path.</param>
		/// <exception cref="System.ArgumentNullException">Path may not be empty or null.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception"></exception>
		public static void SetSpecialFolderPath ( Environment.SpecialFolder knownFolderType, string path )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				throw new ArgumentNullException ( "path" );
			}

			if( Shell32.SHSetFolderPath ( knownFolderType, IntPtr.Zero, 0, path ) != 0 ) {
				throw new Win32Exception ();
			}
		}

		/// <summary>
		/// Gets the special folder path.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="flag">Use current path or default windows path</param>
		/// <returns>System.String.</returns>
		public static string GetSpecialFolderPath( Environment.SpecialFolder knownFolderType, SHGFP flag = SHGFP.SHGFP_TYPE_DEFAULT)
		{
			StringBuilder path = new StringBuilder( 256 );
			if( Shell32.SHGetFolderPath( IntPtr.Zero, knownFolderType, IntPtr.Zero, flag, path) != 0 ) {
				throw new Win32Exception ();
			}

			return path.ToString ();
		}

		/// <summary>
		/// Gets the special folder path.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="flag">Use current path or default windows path</param>
		/// <returns>System.String.</returns>
		public static string GetSpecialFolderPath( Guid knownFolderType, KF_FLAG flag = KF_FLAG.KF_FLAG_DEFAULT_PATH )
		{
			StringBuilder path = new StringBuilder( 256 );
			if( Shell32.SHGetKnownFolderPath( knownFolderType, flag, IntPtr.Zero, out path) != 0 ) {
				throw new Win32Exception ();
			}

			return path.ToString ();
		}

		/// <summary>
		/// Sets the special folder path.
		/// </summary>
		/// <param name="knownFolderType">Type of the known folder.</param>
		/// <param name="path">The path.</param>
		/// <exception cref="ArgumentNullException">Path may not be empty or null.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception"></exception>
		public static void SetSpecialFolderPath( Guid knownFolderType, string path )
		{
			if( String.IsNullOrWhiteSpace( path ) ) {
				throw new ArgumentNullException ( "path" );
			}

			if( Shell32.SHSetKnownFolderPath( knownFolderType, KF_FLAG.KF_FLAG_DEFAULT, IntPtr.Zero, path) != 0) {
				throw new Win32Exception ();
			}
		}

		/// <summary>
		/// Gets the upper path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>System.String.</returns>
		public static string GetUpperPath ( string path )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				return null;
			}

			string[] splitted = path.Split ( Path.DirectorySeparatorChar.ToString ().ToCharArray (), StringSplitOptions.RemoveEmptyEntries );

			if( splitted.Length <= 1 ) {
				return null;
			}

			string[] collection = new string[ splitted.Length - 1 ];
			for( int i = 0 ; i < splitted.Length - 1 ; i++ ) {
				collection[ i ] = splitted[ i ] + Path.DirectorySeparatorChar;
			}
			return path.Substring ( 0, path.Length - path.TrimStart ( Path.DirectorySeparatorChar ).Length ) + Path.Combine ( collection );
		}

		/// <summary>
		/// Gets the root path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>System.String.</returns>
		public static string GetRootPath ( string path )
		{
			if( String.IsNullOrWhiteSpace ( path ) ) {
				return null;
			}

			if( Path.IsPathRooted ( path ) ) {
				return Path.GetPathRoot ( path );
			}
			return null;
		}

		/// <summary>
		/// Paths the equals.
		/// </summary>
		/// <param name="a">The first path.</param>
		/// <param name="b">The second path.</param>
		/// <returns><c>true</c> if the two paths are the same, <c>false</c> otherwise</returns>
		public static bool PathEquals ( string a, string b )
		{
			if( String.IsNullOrWhiteSpace ( a ) && String.IsNullOrWhiteSpace ( b ) ) {
				return true;
			}

			string first = a;
			string second = b;

			if( !String.IsNullOrWhiteSpace ( a ) && !a.EndsWith ( @"\" ) ) {
				first = a + @"\";
			}

			if( !String.IsNullOrWhiteSpace ( b ) && !b.EndsWith ( @"\" ) ) {
				second = b + @"\";
			}


			return String.Compare ( first, second, true ) == 0;
		}
	}
}
