using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

internal static class NoDisplay
{
    // The library shows its caught errors in a modal MessageBox. Without a display Mono's
    // MessageBox throws at once and the library's own catch goes on, so these tests run without
    // one; the forms are tested in HardwareIdentity.Forms.Tests.
    [ModuleInitializer]
    internal static void Unset()
    {
        Environment.SetEnvironmentVariable("DISPLAY", null);
    }
}
