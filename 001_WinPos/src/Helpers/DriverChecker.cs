/*
 * Reports whether a register type's driver can be created and whether its version reaches the
 * minimum that register class declares. GetDriverStatus reads the version by creating that type's
 * driver object and turns any failure there into NotFound. Otherwise it compares the versions with
 * System.Version. ATOL and SHTRIH have their own drivers and minimums, and every other type uses
 * the third driver with DravaNoKKM's minimum.
 */
using Atol.Drivers10.Fptr;
using DrvFRLib;
using KKTDrvLib;
using System;
using System.Reflection;
using WinPos.Model;
using WinPos.Model.Enum;

namespace WinPos.Helpers
{
    /// <summary>
    /// Проверка драйвера ККМ: установлен ли он и не ниже ли его версия требуемой классом ККМ.
    /// </summary>
    public class DriverChecker
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DriverStatus GetDriverStatus(KkmTypeEnum kkmType)
        {
            string version;
            try
            {
                version = GetDriverVersion(kkmType);
            }
            catch (Exception ex)
            {
                Logger.Error($"Драйвер {kkmType} не найден: {ex.Message}");
                return DriverStatus.NotFound;
            }

            Logger.Info($"Версия драйвера {kkmType}: {version}");
            // Comparison is numeric part by part, so 10.9.0 counts as below 10.10.0. A version
            // string that System.Version cannot parse throws here, outside the try block.
            return new Version(version) < new Version(GetDriverRequaredVersion(kkmType)) ? DriverStatus.OutDated : DriverStatus.Ok;
        }

        public string GetDriverRequaredVersion(KkmTypeEnum kkmType)
        {
            switch (kkmType)
            {
                case KkmTypeEnum.ATOL:
                    return AtolKKM.KKMDriverMinVersion;
                case KkmTypeEnum.SHTRIH:
                    return ShtrihKKM.KKMDriverMinVersion;
                default:
                    return DravaNoKKM.KKMDriverMinVersion;
            }
        }

        private static string GetDriverVersion(KkmTypeEnum kkmType)
        {
            switch (kkmType)
            {
                case KkmTypeEnum.ATOL:
                    return new Fptr().version();
                case KkmTypeEnum.SHTRIH:
                    return new DrvFR().DriverVersion;
                default:
                    return new KKTDrv().DriverVersion;
            }
        }
    }
}
