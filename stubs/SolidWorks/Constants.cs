// Stand-in for the SOLIDWORKS API constants (SolidWorks.Interop.swconst): the members the add-in uses.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY = 2
    }

    public enum swCommandItemType_e
    {
        swMenuItem = 1,
        swToolbarItem = 2
    }

    public enum swCommandTabButtonTextDisplay_e
    {
        swCommandTabButton_TextBelow = 1
    }
}
