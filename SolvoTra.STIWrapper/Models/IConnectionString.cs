/*
 * Declares a type that exposes a connection string that can be read and set.
 */
namespace SolvoTra.STIWrapper.Models
{
    interface IConnectionString
    {
        string ConnectionString { get; set; }
    }
}
