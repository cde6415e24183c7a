// Stand-in for the Noah host's module registration (Himsa.Noah.Modules): registered modules are
// kept in the stand-in host's memory.
using System;
using System.Collections.Generic;

namespace Himsa.Noah.Modules
{
    public class Registration : IDisposable
    {
        public class DataType
        {
            public short DataTypeCode { get; set; }
            public short DataFmtStd { get; set; }
        }

        public class Protocol
        {
            public int Code { get; set; }
            public List<DataType> DataTypes { get; set; }
        }

        /// <summary>
        /// False when the module is already registered.
        /// </summary>
        public bool RegisterModule(RegistrationData data)
        {
            if (NoahHost.Registered.Exists(r => r.ManufacturerId == data.ManufacturerId && r.ManufacturerModuleId == data.ManufacturerModuleId))
                return false;
            NoahHost.Registered.Add(data);
            return true;
        }

        public void UnRegisterModule(short manufacturerId, short moduleId)
        {
            NoahHost.Registered.RemoveAll(r => r.ManufacturerId == manufacturerId && r.ManufacturerModuleId == moduleId);
        }

        public void Dispose()
        {
        }
    }

    public class RegistrationData : IDisposable
    {
        public string ModuleName { get; set; }
        public int ModuleCategory { get; set; }
        public string ExePath { get; set; }
        public short ManufacturerId { get; set; }
        public short ManufacturerModuleId { get; set; }
        public string ButtonDLLPath { get; set; }
        public string HelpPath { get; set; }
        public string PrintHandler { get; set; }
        public bool Show { get; set; }
        public string Version { get; set; }
        public List<Registration.Protocol> Protocols { get; set; }
        public List<Registration.DataType> ActionMake { get; set; }
        public List<Registration.DataType> ActionShow { get; set; }
        public string IMCServer { get; set; }
        public string UninstallCmd { get; set; }

        public void Dispose()
        {
        }
    }
}
