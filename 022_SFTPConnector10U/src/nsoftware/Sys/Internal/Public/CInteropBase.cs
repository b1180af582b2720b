namespace nsoftware.Sys.Internal.Public {
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SFTPConnector10U;

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
internal class CInteropBase: IDisposable {
/// <summary>
/// Set once per process in the static constructor: true when the platform is not Win32NT.
/// </summary>
protected static bool IsWin9x;
/// <summary>
/// The finalizer calls the virtual Dispose, so a subclass override runs on both explicit disposal
/// and finalization.
/// </summary>
~CInteropBase() { Dispose(); }

public CInteropBase()
{
}

static CInteropBase() {
IsWin9x = (Environment.OSVersion.Platform != PlatformID.Win32NT);
}

public virtual void Dispose() {
}

}

}
