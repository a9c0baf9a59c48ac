/*
 * Loads the DotNetZip assembly from Ionic.Zip.dll at run time and exposes its ZipFile, ZipEntry
 * and ExtractExistingFileAction types as dynamic values, so callers need no compile-time reference
 * to the library. Initialize must run first; until then every type field is null.
 */
using System;

using System.Reflection;


namespace SolvoTra.Common.Zip
{
	public sealed class IonicZipLib
	{
		/* Note: The DotNetZip package must be installed separately to provide Ionic.Zip.dll.

				Nuget Install-Package DotNetZip -Version 1.9.6.3

		*/
		private const String DllPath = "Ionic.Zip.dll";
		private const String DllNamespace = "Ionic.Zip";
		private const String ZipFileClassName = "ZipFile";
		private const String ZipEntryClassName = "ZipEntry";
		private const String ExtractExistingFileActionEnumName = "ExtractExistingFileAction";
		
		private Assembly _assembly = null;
		private Type _zipFile = null;
		private Type _zipEntry = null;
		private Type _extractExistingFileAction = null;

		public bool Initialize()
		{
			try
			{
				// Assembly.GetType returns null for a name it cannot find, so Initialize can
				// report true while one of the type fields is still null.
				_assembly = Assembly.LoadFrom(DllPath);
				_zipFile = _assembly.GetType(String.Format("{0}.{1}", DllNamespace, ZipFileClassName));
				_zipEntry = _assembly.GetType(String.Format("{0}.{1}", DllNamespace, ZipEntryClassName));
				_extractExistingFileAction = _assembly.GetType(String.Format("{0}.{1}", DllNamespace, ExtractExistingFileActionEnumName));
			}
			catch
			{
				// Any failure clears all four fields and reports false, so no partial load is left
				// behind.
				_assembly = null;
				_zipFile = null;
				_zipEntry = null;
				_extractExistingFileAction = null;
				return false;
			}

			return true;
		}

		public dynamic ZipFile
		{
			get
			{
				try
				{
					return _zipFile;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public dynamic ZipEntry
		{
			get
			{
				try
				{
					return _zipEntry;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public dynamic GetExtractExistingFileAction(String enumValue)
		{
			try
			{
				// Reads the public static enum field with this name; an unknown name or a missing
				// Initialize call yields null.
				var field = _extractExistingFileAction.GetField(enumValue);
				return field.GetValue(ExtractExistingFileAction);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public dynamic ExtractExistingFileAction
		{
			get
			{
				try
				{
					// Activator creates the enum's default value, the member whose numeric value
					// is 0.
					return Activator.CreateInstance(_extractExistingFileAction);
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public dynamic ExtractExistingFileActionEnum
		{
			get
			{
				try
				{
					// Returns the Type itself rather than an instance of the enum.
					return _extractExistingFileAction;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}
	}
}
