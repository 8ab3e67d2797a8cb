// Stand-in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit), which no registry serves:
// only the enum PaletteMode, the one type CommonUtil's Args uses.
namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteMode
    {
        Global
    }
}
