/*
 * Parameterless notification sent to a consumer when its FIDs have changed.
 */
namespace VelneDex
{
    using VelneDex.Utils;

    internal interface IFidConsumer
    {
        void FidsChanged();
    }
}
