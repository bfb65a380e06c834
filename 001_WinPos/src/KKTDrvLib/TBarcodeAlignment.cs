/*
 * Same alignment values as the DrvFRLib enum, but its own Guid and TypeIdentifier make it a
 * distinct COM type.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace KKTDrvLib
{
    [Guid("04CFA9E9-25D1-4915-AD73-46CCCF3DB55B")]
    [TypeIdentifier("06139763-39a8-4fa3-b484-63db32a57a06", "KKTDrvLib.TBarcodeAlignment")]
    public enum TBarcodeAlignment
    {
        baCenter,
        baLeft,
        baRight,
    }
}
