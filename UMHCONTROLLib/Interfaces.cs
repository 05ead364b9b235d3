using System.Runtime.InteropServices;

namespace UMHCONTROLLib
{
    /// <summary>
    /// The control's class interface: the dispatch methods and its events.
    /// </summary>
    [Guid("02D7BE78-26B0-4478-AA1C-AD53BA9010AF")]
    [CoClass(typeof(UMHControlClass))]
    [ComImport]
    public interface UMHControl : _DUMHControl, _DUMHControlEvents_Event
    {
    }

    /// <summary>
    /// The control's event dispatch interface; the control raises no event the programs handle.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DUMHControlEvents
    {
    }

    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DUMHControlEvents_Event
    {
    }
}
