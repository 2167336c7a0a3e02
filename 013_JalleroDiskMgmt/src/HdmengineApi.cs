namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Shared names of the native engine's API, imported with `using static` by the interop files.
    /// </summary>
    public static class HdmengineApi
    {
    }
}
