/*
 * Loads the Ionic.Zip assembly at run time from a path relative to the current directory and looks
 * up its ZipFile, ZipEntry and ExtractExistingFileAction types by name, so callers can use them
 * through reflection without a compile-time reference. Initialize must succeed before the other
 * members are useful; until then each of them returns null. Results are handed out as Type objects
 * or boxed values, and construction and method calls are left to the caller.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;

namespace SolvoTra.Common.Zip
{
  /// <summary>
  /// This class allows access to the functions of Ionic.Zip.dll.
  /// The IonicZipLib class uses reflection to access the classes contained in the library.
  /// </summary>
  public sealed class IonicZipLib
  {
    #region Constants
    private const string DllPath = @"Ionic.Zip.dll";
    private const string DllNamespace = "Ionic.Zip";
    private const string ZipFileClassName = "ZipFile";
    private const string ZipEntryClassName = "ZipEntry";
    private const string ExtractExistingFileActionEnumName = "ExtractExistingFileAction";
    #endregion

    #region Methods
    /// <summary>
    /// Returns false and clears all fields when loading throws. Assembly.GetType returns null
    /// instead of throwing for a name it cannot find, so a true result can still leave an
    /// individual type field null.
    /// </summary>
    public bool Initialize()
    {
      try
      {
        _assembly = Assembly.LoadFrom(DllPath);
        _zipFile = _assembly.GetType(string.Format("{0}.{1}", DllNamespace, ZipFileClassName));
        _zipEntry = _assembly.GetType(string.Format("{0}.{1}", DllNamespace, ZipEntryClassName));
        _extractExistingFileAction = _assembly.GetType(string.Format("{0}.{1}", DllNamespace, ExtractExistingFileActionEnumName));
      }
      catch
      {
        _assembly = null;
        _zipFile = null;
        _zipEntry = null;
        _extractExistingFileAction = null;
        return false;
      }

      return true;
    }

    public object ZipFile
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

    public object ZipEntry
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

    public object GetExtractExistingFileAction(string enumValue)
    {
      try
      {
        // Reads the public static field named enumValue on the enum type, which yields that enum
        // member boxed; the instance argument is ignored for static fields. An unknown name makes
        // GetField return null, and the resulting NullReferenceException is caught, so the method
        // returns null.
        return ( _extractExistingFileAction.GetField(enumValue) ).GetValue(ExtractExistingFileAction);
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Activator.CreateInstance on an enum type yields its zero value boxed, whichever member that
    /// is.
    /// </summary>
    public object ExtractExistingFileAction
    {
      get
      {
        try
        {
          return Activator.CreateInstance(_extractExistingFileAction);
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Returns the enum Type itself, while ExtractExistingFileAction returns a value of that type.
    /// </summary>
    public object ExtractExistingFileActionEnum
    {
      get
      {
        try
        {
          return _extractExistingFileAction;
        }
        catch (Exception)
        {
          return null;
        }
      }
    }
    #endregion

    #region Fields
    private Assembly _assembly = null;
    private Type _zipFile = null;
    private Type _zipEntry = null;
    private Type _extractExistingFileAction = null;
    #endregion
  }
}
