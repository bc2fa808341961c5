/*
 * Groups OID entries into one list per category, each entry tagged with a Brand, a Mode and a Sort
 * number. These classes hold data only and choose no entry themselves.
 */
using System;
using System.Collections.Generic;

namespace CommonUtils
{
    public class PrinterOidConfigs
    {
        /// <summary>
        /// Every list is null until assigned, as no constructor or initializer creates them.
        /// </summary>
        public List<OidConfig> Brand { get; set; }
        public List<OidConfig> Mode { get; set; }
        public List<OidConfig> MachineSn { get; set; }
        public List<OidConfig> Speed { get; set; }
        public List<OidConfig> DevOid { get; set; }    
        public List<OidConfig> Counter_blackMachine { get; set; }  
        public List<OidConfig> Counter_content { get; set; }
        public List<OidConfig> Counter_num { get; set; }
        public List<OidConfig> Powder_Bottle { get; set; }
        public List<OidConfig> Powder_Num { get; set; }  
        public List<OidConfig> Powder_Total { get; set; }       
        public List<OidConfig> MachineState { get; set; }
        public List<OidConfig> Exception { get; set; }
        public List<OidConfig> BrandAndMode { get; set; }        
        /// <summary>
        /// Brand-named counter lists sit beside the generic Counter_ lists as separate properties.
        /// </summary>
        public List<OidConfig> KM_counter_black { get; set; }
        public List<OidConfig> KM_counter_color { get; set; }
        public List<OidConfig> Fujifilm_counter_color { get; set; }        
        public List<OidConfig> Fujifilm_counter_black { get; set; }
        public List<OidConfig> Epson_counter_color { get; set; }
        public List<OidConfig> Epson_counter_black { get; set; }

    }

    public class OidConfig
    {
        public string Brand { get; set; }
        public string Mode { get; set; }
        public string Oid { get; set; }
        /// <summary>
        /// An int, so an entry whose Sort is never set holds 0.
        /// </summary>
        public int Sort { get; set; }
    }
}
