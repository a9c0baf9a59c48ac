/*
 * Exception for the CAN API that also prints its message to the console.
 */
using System;

namespace SolvoTra.VSCom.CanApi
{
    class VSCANException : Exception
    {
        public VSCANException(string str) : base(str)
        {
            Console.WriteLine(str);
        }
    }
}
