/*
 * Plain data holders for lists of OID entries, one list per kind of reading such as brand, mode,
 * counters, toner or state, with each entry scoped by brand and mode. Nothing here filters, orders
 * or validates the lists, and a property left unset stays null rather than empty.
 */
using System;
using System.Collections.Generic;

namespace CommonUtils
{
    public class PrinterOidConfigs
    {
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
        public List<OidConfig> KM_counter_black { get; set; }
        public List<OidConfig> KM_counter_color { get; set; }
        public List<OidConfig> Fujifilm_counter_color { get; set; }        
        public List<OidConfig> Fujifilm_counter_black { get; set; }
        public List<OidConfig> Epson_counter_color { get; set; }
        public List<OidConfig> Epson_counter_black { get; set; }

    }

    /// <summary>
    /// Brand, Mode and Oid are free text, and this class defines no matching rules for them.
    /// </summary>
    public class OidConfig
    {
        public string Brand { get; set; }
        public string Mode { get; set; }
        public string Oid { get; set; }
        /// <summary>
        /// Only stored: nothing in this class sorts by it, and it is zero when unset.
        /// </summary>
        public int Sort { get; set; }
    }
}
