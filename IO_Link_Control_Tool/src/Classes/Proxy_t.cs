/*
 * Loads an assembly from a file path through an object whose calls can cross application domain
 * boundaries.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    internal class Proxy_t : MarshalByRefObject
    {
            public System.Reflection.Assembly GetAssembly(string assemblyPath)
            {
                try
                {
                    // Any load failure, such as a missing file or a relative path, yields null
                    // instead of an exception.
                    return System.Reflection.Assembly.LoadFile(assemblyPath);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
