/*
 * Defines the base type for brand-specific machine handlers and a factory that picks one by brand.
 * Each virtual operation (reading and uploading machine messages, counters, exceptions and powder)
 * throws NotImplementedException unless a subclass overrides it. CreateBrandObject maps a Brand to
 * its subclass and then narrows the static ReadConfig lists to entries whose brand text matches
 * the enum description. Those lists are static, so every instance shares the filter from the most
 * recent successful call.
 */
using System;
using System.Collections.Generic;
using CommonUtils;

namespace CommonUtils.BrandObject
{
    public abstract class BaseObject
   {
        /// <summary>
        /// Shared by every BaseObject. Each successful CreateBrandObject call replaces this list,
        /// so handlers for different brands cannot hold separate lists at the same time.
        /// </summary>
        public static List<MateValueConfig> MateValueConfigs = new List<MateValueConfig>();
        public static List<FindNumData> FindNumDatas = new List<FindNumData>();

        public virtual void GetMachineMsg(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }
        public virtual void UploadMachineMsg(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }
        public virtual Counter GetCounter(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }
        public virtual void UploadCounter(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }
        public virtual void UploadException(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }
        public virtual void UploadPowder(MachineConfig machineConfig)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null brand, or one with no case below, returns null and leaves both static lists
        /// unchanged.
        /// </summary>
        public static BaseObject CreateBrandObject(Brand? brand)
        {
            BaseObject baseObject = null;
            switch (brand)
            {
                case Brand.RICOH:
                    baseObject = new RICOHObject();
                    break;
                case Brand.KONICA:
                    baseObject = new KONICAObject();
                    break;
                case Brand.XEROX:
                    baseObject = new XEROXObject();
                    break;
                case Brand.CANON:
                    baseObject = new CANONObject();
                    break;
                case Brand.XEROX2:
                    baseObject = new XEROX2Object();
                    break;
                case Brand.FUJIFILM:
                    baseObject = new FUJIFILMObject();
                    break;
                case Brand.EPSON:
                    baseObject = new EPSONObject();
                    break;
            }

            if (baseObject != null)
            {
                // If the ReadConfig list is null, the static list keeps whatever a previous call
                // left in it.
                if (ReadConfig.MateValueConfigs != null)
                    MateValueConfigs = ReadConfig.MateValueConfigs.FindAll(c => c.Brand == DataFunction.GetEnumDescription(brand));
                if (ReadConfig.FindNumDatas != null)
                    FindNumDatas = ReadConfig.FindNumDatas.FindAll(c => c.brand == DataFunction.GetEnumDescription(brand));

                return baseObject;
            }
            else
            {
                return null;
            }
        }
    }
}
