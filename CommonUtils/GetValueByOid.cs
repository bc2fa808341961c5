/*
 * Reads SNMP values for a machine from OID configurations. Each public method picks its configs.
 * Read then queries each picked OID in ascending Sort order through SnmpHelper.GetDataByOid at the
 * machine's IP and port, and appends every returned row to one list. A null config list gives an
 * empty result, and an OID whose read fails adds no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils
{
    /// <summary>
    /// 按 OID 配置读取机器的值
    /// </summary>
    public static class GetValueByOid
    {
        /// <summary>
        /// 品牌相同、型号为空或相同的配置，按 Sort 顺序读取
        /// </summary>
        public static List<TableData> GetValue(MachineConfig machineConfig, List<OidConfig> oidConfigs)
        {
            return Read(machineConfig, MatchConfigs(machineConfig, oidConfigs), c => c.Oid);
        }

        /// <summary>
        /// 在每个配置的 OID 后加上 oid 的最后一位（表的行号）读取
        /// </summary>
        public static List<TableData> GetValueByTwoOid(MachineConfig machineConfig, string oid, List<OidConfig> oidConfigs)
        {
            string index = oid.Split('.').Last();
            return Read(machineConfig, MatchConfigs(machineConfig, oidConfigs), c => c.Oid + "." + index);
        }

        public static List<TableData> GetValue_KMBrandAndMode(MachineConfig machineConfig, List<OidConfig> oidConfigs)
        {
            // Selects configs by brand text alone, case-insensitively, and ignores the machine's
            // own Brand and Mode.
            return Read(machineConfig, oidConfigs?.Where(c => c.Brand != null && c.Brand.Contains("KONICA", StringComparison.OrdinalIgnoreCase)), c => c.Oid);
        }

        public static List<TableData> GetValue_XeBrandAndMode(MachineConfig machineConfig, List<OidConfig> oidConfigs)
        {
            return Read(machineConfig, oidConfigs?.Where(c => c.Brand != null && c.Brand.Contains("Xerox", StringComparison.OrdinalIgnoreCase)), c => c.Oid);
        }

        private static IEnumerable<OidConfig> MatchConfigs(MachineConfig machineConfig, List<OidConfig> oidConfigs)
        {
            // Brand must be equal exactly and case-sensitively; a config with an empty Mode
            // applies to every mode of that brand.
            return oidConfigs?.Where(c => c.Brand == machineConfig.Brand && (string.IsNullOrEmpty(c.Mode) || c.Mode == machineConfig.Mode));
        }

        private static List<TableData> Read(MachineConfig machineConfig, IEnumerable<OidConfig> oidConfigs, Func<OidConfig, string> oidOf)
        {
            var rows = new List<TableData>();
            if (oidConfigs == null)
            {
                return rows;
            }
            foreach (OidConfig config in oidConfigs.OrderBy(c => c.Sort))
            {
                rows.AddRange(SnmpHelper.GetDataByOid(oidOf(config), machineConfig.IpAddress, machineConfig.Port));
            }
            return rows;
        }
    }
}
