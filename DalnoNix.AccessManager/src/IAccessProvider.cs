/*
 * Named source of an access identifier; AccessManager treats null as none.
 */
namespace DalnoNix.AccessManager
{
    public interface IAccessProvider
    {
        string Name { get; }
        string GetAccessIdentifier();
    }
}
