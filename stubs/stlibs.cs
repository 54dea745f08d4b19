// Stand-in: the stlibs library's stlibs type, which HBDevicesAccess takes and never uses.
namespace stlibs
{
    public class stlibs
    {
    }
}
