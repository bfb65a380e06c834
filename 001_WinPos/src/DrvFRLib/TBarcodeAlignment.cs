/*
 * Mirrors a COM barcode-alignment enum whose Guid and TypeIdentifier attributes tie it to the
 * library's type: center 0, left 1, right 2.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DrvFRLib
{
    [Guid("E6D6AEFE-F942-45D9-847F-B307AA023A83")]
    [TypeIdentifier("332c8050-469c-4b4d-a192-68cd3cb252ba", "DrvFRLib.TBarcodeAlignment")]
    public enum TBarcodeAlignment
    {
        baCenter,
        baLeft,
        baRight,
    }
}
