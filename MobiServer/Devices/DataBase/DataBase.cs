/*
 * Declares an internal, empty class whose only member is a parameterless constructor.
 */
namespace MobiServer.Devices.DataBase
{
    class DataBase
    {
        public DataBase()
        {
        }
    }
}
