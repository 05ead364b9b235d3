// Stand-in for the ActiveX wrapper AxUMHCONTROLLib.AxUMHControl of the UMH USB dongle (a device).
// There is no device here: every OperateDog call answers that no key is present.
// CreateHandle, SetVisibleCore and ProcessMnemonic are overridden because Mono's AxHost throws in them (no ActiveX).
using System;
using System.Windows.Forms;

namespace AxUMHCONTROLLib
{
    public class AxUMHControl : AxHost
    {
        /// <summary>OperateDog's answer when no dongle is plugged in.</summary>
        public const int NoKey = -1;

        public AxUMHControl() : base("C4B873F4-099F-4DD7-88D2-2EF97EFE03E8")
        {
        }

        public short addr { get; set; }
        public short bytes { get; set; }
        public int password { get; set; }
        public int cas { get; set; }
        public int command { get; set; }
        public string memdata { get; set; } = "";

        /// <summary>Runs command on the dongle; nonzero means it failed. No dongle is present.</summary>
        public int OperateDog()
        {
            memdata = "";
            return NoKey;
        }

        protected override void CreateHandle()
        {
        }

        protected override void SetVisibleCore(bool value)
        {
        }

        protected override bool ProcessMnemonic(char charCode)
        {
            return false;
        }
    }
}
