namespace FenviVan.ReadDock
{
    // SKELETON (issue 4)
    public class DockConnection
    {
    }
}
