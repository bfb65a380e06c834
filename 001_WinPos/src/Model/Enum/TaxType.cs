namespace WinPos.Model.Enum
{
    /// <summary>
    /// Keys of the per-rate VAT sums the registers collect for a receipt. The values are the
    /// driver's tax slots 1–12 (the numbers of DravaNoKKMTax/ShtrihKKMTax), so every slot that
    /// GetTaxPosition returns and SetTaxSumms reads is a key; the older 18% names take the slots
    /// 7–12 that have no name of their own here.
    /// </summary>
    public enum TaxType
    {
        Tax20 = 1,
        Tax10 = 2,
        Tax0 = 3,
        WithoutTax = 4,
        Tax120 = 5,
        Tax010110 = 6,
        Tax18 = 7,
        Tax118 = 8,
        Tax01818 = 9,
        Tax01820 = 10,
        Tax11818 = 11,
        Tax11820 = 12
    }
}
