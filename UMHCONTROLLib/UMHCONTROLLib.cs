/*
 * Declares COM interop types so managed code can create an ActiveX control and call its two
 * dispatch methods. UMHControlClass is the creatable coclass; its extern methods are bound by the
 * runtime to the matching DispIds on the dispatch interface _DUMHControl. Events come through the
 * source interface named in ComSourceInterfaces, and the sink helper carries a cookie field.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UMHCONTROLLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("UMHCONTROLLib._DUMHControlEvents\0\0")]
    [Guid("C4B873F4-099F-4DD7-88D2-2EF97EFE03E8")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ComImport]
    public class UMHControlClass : _DUMHControl, UMHControl, _DUMHControlEvents_Event
    {
        /// <summary>
        /// PreserveSig keeps the signature as declared, so the int comes back to the caller as the
        /// method's own result.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern int OperateDog();

        /// <summary>
        /// DispId -552 is the standard ActiveX AboutBox dispatch ID.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void AboutBox();
    }

    [Guid("02D7BE78-26B0-4478-AA1C-AD53BA9010AF")]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface _DUMHControl
    {
        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int OperateDog();

        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();
    }

    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DUMHControlEvents_SinkHelper : _DUMHControlEvents
    {
        /// <summary>
        /// Connection-point cookie for this sink; the constructor starts it at zero.
        /// </summary>
        public int m_dwCookie;

        internal _DUMHControlEvents_SinkHelper()
        {
            m_dwCookie = 0;
        }
    }
}
