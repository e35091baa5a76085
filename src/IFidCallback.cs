/*
 * Callback through which a chosen FID is handed back as a PxField.
 */
namespace VelneDex
{
    using VelneDex.Utils;

    internal interface IFidCallback
    {
        void OnNewFid(PxField fid);
    }
}
