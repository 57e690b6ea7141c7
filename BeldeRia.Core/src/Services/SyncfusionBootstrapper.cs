/*
 * The one-time set-up the PDF libraries need before any service uses them. Safe to call more than
 * once; App and the worker both call it first. The libraries in use here (the stand-in under
 * stubs/) set up their fonts and native code on first use, so nothing more is done, and no
 * licence key is registered.
 */
namespace BeldeRia.Core.Services;

public static class SyncfusionBootstrapper
{
    private static bool _registered;

    public static void Register()
    {
        if (_registered)
        {
            return;
        }

        _registered = true;
    }
}
