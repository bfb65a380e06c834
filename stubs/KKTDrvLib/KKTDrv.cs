// Stands in for the RR-Electro fiscal register driver, the vendor's COM library KKTDrvLib (class
// KKTDrv), which cannot be had here. KKTDrv is a near clone of the Shtrih driver DrvFR, so this
// stand-in is the DrvFR stand-in (stubs/DrvFRLib) with the RR-Electro model name and the
// library's own TBarcodeAlignment type.
namespace KKTDrvLib
{
    public class KKTDrv : DrvFRLib.DrvFR
    {
        public KKTDrv() : base("РР-04Ф")
        {
        }

        public new TBarcodeAlignment BarcodeAlignment
        {
            get { return (TBarcodeAlignment)base.BarcodeAlignment; }
            set { base.BarcodeAlignment = (DrvFRLib.TBarcodeAlignment)value; }
        }
    }
}
