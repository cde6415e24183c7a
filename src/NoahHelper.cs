/*
 * Wraps the NOAH host's module API for this module. It lazily owns one ModuleAPI and connects with
 * the vendor and module ids packed into one integer. It hands host callbacks to a handler that a
 * NoahDatabase later attaches itself to. It also registers and unregisters the module with the
 * host, building data types from the supported test modules and mapping each module and ear side
 * to a host data type code. The installed host version is read once from the registry when the
 * type is first used. Connect must succeed before databases, launch info or user data are used;
 * Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Noah.Common;
using Noah.Enums;
using Action = Himsa.Noah.Modules.Action;

namespace Noah
{
    using static Himsa.Noah.Modules.Registration;

    public class NoahHelper : INoahHelper
    {
        ModuleAPI m_moduleApi;
        bool m_isConnected;
        bool? m_isImc;
        /// <summary>
        /// One handler serves the helper's whole lifetime. It is passed to every host connect and
        /// allows everything until a database is attached.
        /// </summary>
        NoahCallBackHandler m_callBackHandler = new NoahCallBackHandler();
        public object m_noahLockObject = new object();
        private object m_imcServerWrapper;
        /// <summary>
        /// Declared null and assigned only in the static constructor.
        /// </summary>
        static readonly Version m_noahVersion = null;

        /// <summary>
        /// Reads the version text from the local machine registry. A missing key, an empty or
        /// unparsable value, or any exception leaves NoahVersion null.
        /// </summary>
        static NoahHelper()
        {
            try
            {
                // Check noah version
                if (m_noahVersion == null)
                {
                    var noahV4Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4");
                    if (noahV4Key != null)
                    {
                        string noahV4Version = (string)noahV4Key.GetValue("Version");
                        if (!string.IsNullOrEmpty(noahV4Version))
                        {
                            if (Version.TryParse(noahV4Version, out Version version))
                                m_noahVersion = version;
                        }
                    }
                }
            }
            catch { }
        }

        public static Version NoahVersion => m_noahVersion;

        public IDatabase CreateDatabase()
        {
            return new NoahDatabase(this);
        }

        public void Dispose()
        {
            Disconnect();
            // An API made without a connection, or left by a failed one, is released as well.
            m_moduleApi?.Dispose();
            m_moduleApi = null;
            // Afterwards CallBackHandler returns null, and reading ModuleApi would create a fresh
            // API.
            m_noahLockObject = null;
            m_callBackHandler = null;
        }


        /// <summary>
        /// Creates the API on first access, including from IsLauchedWithImc or
        /// CreateImcServerWrapper, and keeps it until Disconnect or Dispose drops it.
        /// </summary>
        public ModuleAPI ModuleApi
        {
            get
            {
                return m_moduleApi ?? (m_moduleApi = new ModuleAPI());
            }
        }

        internal NoahCallBackHandler CallBackHandler => m_callBackHandler;

        #region INoahHelper
        public short VendorId { get; set; }
        public short ModuleId { get; set; }

        public string ModuleName { get; set; }

        public short DeviceType { get; set; } = 1;

        /// <summary>
        /// Puts the vendor id in the upper 16 bits and the module id in the lower 16; VendorId 3
        /// and ModuleId 2 give 0x30002, that is 196610.
        /// </summary>
        public int VendorModuleId => VendorId << 16 | ModuleId;

        public bool IsVendorEqual(int noahModuleId)
        {
            // The arithmetic shift recovers the upper half, so 196610 >> 16 is 3.
            return (noahModuleId >> 16 == VendorId);
        }

        public bool IsModuleEqual(int noahModuleId)
        {
            // Compares the lower 16 bits only; 196610 & 0xffff is 2.
            return (noahModuleId & 0xffff) == ModuleId;
        }

        public bool IsModuleEqualOrGreater(int noahModuleId)
        {
            return (noahModuleId & 0xffff) >= ModuleId;
        }

        public bool IsAvant(int noahModuleId)
        {
            // True when the vendor half matches and the module half lies between 5000 and 5020
            // inclusive.
            return IsVendorEqual(noahModuleId) && ((noahModuleId & 0xffff) >= 5000) && ((noahModuleId & 0xffff) <= 5020);
        }

        /// <summary>
        /// The connected flag is set before calling the host and cleared on every failure path, so
        /// a repeated call after success returns at once without touching the API. An exception
        /// from the host call is reported as NotInstalled. Both successful host results map to
        /// Success, ErrorNoHostSwitch maps to NoConnection, and any other result maps to Failure.
        /// </summary>
        public ConnectionResult Connect()
        {
            if (m_isConnected)
                return ConnectionResult.Success;

            m_isConnected = true;

            ConnectRes res;
            try
            {
                res = ModuleApi.Connect(VendorModuleId, m_callBackHandler, false, true);
            }
            catch (Exception ex)
            {
                m_isConnected = false;
                return ConnectionResult.NotInstalled;
            }
            switch (res)
            {
                case ConnectRes.Success:
                case ConnectRes.SuccessNotCommercial:
                    return ConnectionResult.Success;
                case ConnectRes.ErrorNoHostSwitch:
                    m_isConnected = false;
                    return ConnectionResult.NoConnection;
                default:
                    m_isConnected = false;
                    return ConnectionResult.Failure;
            }
        }

        /// <summary>
        /// Acts only while connected. It disconnects and disposes the API and drops the reference,
        /// so the next ModuleApi access builds a new one.
        /// </summary>
        public void Disconnect()
        {
            if (m_isConnected)
            {
                m_isConnected = false;
                if (m_moduleApi != null)
                {
                    m_moduleApi.Disconnect();
                    m_moduleApi.Dispose();
                    m_moduleApi = null;
                }
            }
        }

        /// <summary>
        /// An existing API counts as installed. Otherwise a throwaway ModuleAPI is constructed and
        /// disposed, and any exception from that reports false.
        /// </summary>
        public bool IsNoahInstalled
        {
            get
            {
                try
                {
                    if (m_moduleApi != null)
                        return true;

                    using (new ModuleAPI())
                        return true;
                }
                catch (Exception ex)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// A null filter accepts every listed module. When singleSide is set, each supported format
        /// yields one entry coded for both ears; otherwise it yields a left and a right entry. For
        /// example, Tympanometry with two formats gives four entries, while Audiometry with two
        /// gives two.
        /// </summary>
        List<DataType> GetDataTypes(ModuleId[] supportedModules = null)
        {
            var dataTypes = new List<DataType>();

            bool AddTypes(ModuleId moduleId, short[] formats, bool singleSide = false)
            {
                if (supportedModules == null || supportedModules.Any(m => m == moduleId))
                {
                    foreach (var format in formats)
                    {
                        if (singleSide)
                        {
                            dataTypes.Add(new DataType
                            {
                                DataTypeCode = ModuleIdToNoahCode(moduleId, Earside.Both),
                                DataFmtStd = format
                            });
                        }
                        else
                        {
                            dataTypes.Add(new DataType
                            {
                                DataTypeCode = ModuleIdToNoahCode(moduleId, Earside.Left),
                                DataFmtStd = format
                            });
                            dataTypes.Add(new DataType
                            {
                                DataTypeCode = ModuleIdToNoahCode(moduleId, Earside.Right),
                                DataFmtStd = format
                            });
                        }
                    }
                    return true;
                }
                return false;
            }

            AddTypes(global::Common.Interfaces.Enums.ModuleId.Audiometry, global::Common.Interfaces.Enums.ModuleId.Audiometry.SupportedNoahFormats(), true);
            AddTypes(global::Common.Interfaces.Enums.ModuleId.Tympanometry, global::Common.Interfaces.Enums.ModuleId.Tympanometry.SupportedNoahFormats());
            AddTypes(global::Common.Interfaces.Enums.ModuleId.Otoscopy, global::Common.Interfaces.Enums.ModuleId.Otoscopy.SupportedNoahFormats());
            AddTypes(global::Common.Interfaces.Enums.ModuleId.DPOAE, global::Common.Interfaces.Enums.ModuleId.DPOAE.SupportedNoahFormats());
            AddTypes(global::Common.Interfaces.Enums.ModuleId.ECochleography, global::Common.Interfaces.Enums.ModuleId.ECochleography.SupportedNoahFormats());

            return dataTypes;
        }

        /// <summary>
        /// Registers the entry executable as the module's program, button DLL and print handler.
        /// The generated data types serve as the protocol's types and as the make and show actions,
        /// and the version is cut to its first 20 characters. The executable is named as IMC server
        /// when no filter is given or the filter includes Tympanometry. Returns the host's result;
        /// on exception it logs, shows the exception text when interactive, and returns false.
        /// </summary>
        public bool RegisterModule(short manufactureId, short moduleId, string moduleName, string version, ModuleId[] supportedModules = null, bool interactive = false)
        {
            try
            {
                var dataTypes = GetDataTypes(supportedModules);
                using (var regData = new RegistrationData
                {
                    ModuleName = moduleName,
                    ModuleCategory = 1,
                    ExePath = Assembly.GetEntryAssembly().Location,
                    ManufacturerId = manufactureId,
                    ManufacturerModuleId = moduleId,
                    ButtonDLLPath = Assembly.GetEntryAssembly().Location,
                    HelpPath = "",
                    PrintHandler = Assembly.GetEntryAssembly().Location,
                    Show = true,
                    Version = version.Length > 20 ? version.Substring(0, 20) : version,
                    Protocols = new List<Himsa.Noah.Modules.Registration.Protocol>(1)
                                                    {
                                                        new Himsa.Noah.Modules.Registration.Protocol
                                                            {
                                                                Code = 2,
                                                                DataTypes = dataTypes
                                                            }
                                                    },
                    ActionMake = dataTypes,
                    ActionShow = dataTypes,
                    IMCServer = supportedModules != null && !supportedModules.Any(m => m == global::Common.Interfaces.Enums.ModuleId.Tympanometry) ? null : Assembly.GetEntryAssembly().Location,
                    UninstallCmd = ""
                })
                {
                    using (var registration = new Himsa.Noah.Modules.Registration())
                    {
                        var result = registration.RegisterModule(regData);
                        if (interactive)
                        {
                            if (result)
                                SuiteProps.WinMessageBox("Successfully registred module");
                            else
                                SuiteProps.WinMessageBox("Cannot register module (already registered?)");
                        }
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                if (interactive)
                {
                    SuiteProps.WinMessageBox($"{ex.ToString()}");
                }
                ErrorLogger.Log("NOAH", ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Computed once and cached, connecting as a side effect. True only when Connect succeeds
        /// and the host's launch info carries an IMC client; later calls return the cached value
        /// even after a disconnect.
        /// </summary>
        public bool IsLauchedWithImc
        {
            get
            {
                if (m_isImc == null)
                {
                    var result = Connect();
                    m_isImc = (result == ConnectionResult.Success && ModuleApi.GetLaunchInfo().IMCClient != null);
                }
                return m_isImc.Value;
            }
        }


        /// <summary>
        /// Audiometry and HeadSensor return the audiogram code whatever the side, and ButtonPress
        /// returns a fixed code. For sided modules only Earside.Left gives the left code; Right and
        /// Both both give the other, so Tympanometry with Both yields ImpRight. Any module not
        /// listed throws ArgumentException, which RegisterModule catches and logs.
        /// </summary>
        public short ModuleIdToNoahCode(ModuleId moduleId, Earside earside)
        {
            switch (moduleId)
            {
                case global::Common.Interfaces.Enums.ModuleId.Audiometry:
                    return (short)NoahDataTypeCode.Audiogram;
                case global::Common.Interfaces.Enums.ModuleId.Tympanometry:
                    switch (earside)
                    {
                        case Earside.Left:
                            return (short)NoahDataTypeCode.ImpLeft;
                        default:
                            return (short)NoahDataTypeCode.ImpRight;
                    }

                case global::Common.Interfaces.Enums.ModuleId.Otoscopy:
                    switch (earside)
                    {
                        case Earside.Left:
                            return 5;
                        default:
                            return 6;
                    }
                case global::Common.Interfaces.Enums.ModuleId.DPOAE:
                    switch (earside)
                    {
                        case Earside.Left:
                            return 15;
                        default:
                            return 16;
                    }
                case global::Common.Interfaces.Enums.ModuleId.ECochleography:
                    switch (earside)
                    {
                        case Earside.Left:
                            return 23;
                        default:
                            return 24;
                    }
                case global::Common.Interfaces.Enums.ModuleId.ButtonPress:
                    return 126;
                case global::Common.Interfaces.Enums.ModuleId.HeadSensor:
                    return (short)NoahDataTypeCode.Audiogram;
                default:
                    throw new ArgumentException("NoahCode not defined for ModuleId.");
            }
        }

        /// <summary>
        /// Failures are logged rather than thrown, and the method returns no result that reports
        /// them.
        /// </summary>
        public void UnRegisterModule(short manufactureId, short moduleId)
        {
            try
            {
                using (var registration = new Himsa.Noah.Modules.Registration())
                {
                    registration.UnRegisterModule(manufactureId, moduleId);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("NOAH", ex.ToString());
            }
        }

        /// <summary>
        /// Throws InvalidCastException unless the database is a NoahDatabase.
        /// </summary>
        public byte[] GetUserData(IDatabase database)
        {
            return ((NoahDatabase)database).GetUserData();
        }

        public void SetUserData(IDatabase database, byte[] data)
        {
            ((NoahDatabase)database).SetUserData(data);
        }

        public string GetUserName(IDatabase database)
        {
            return ((NoahDatabase)database).GetUserName();
        }

        /// <summary>
        /// Returns the cached wrapper once one exists. When not standalone, it returns null if the
        /// launch info has no IMC client; that null is not cached, so later calls check again. The
        /// Imc assembly is loaded by name and its ImcCreator is created by reflection. If the
        /// creator does not implement IImcCreator, the wrapper stays null. Errors are logged and
        /// rethrown.
        /// </summary>
        public object CreateImcServerWrapper(IModuleController moduleController, bool standalone = false)
        {
            if (m_imcServerWrapper == null)
            {
                if (!standalone && ModuleApi.GetLaunchInfo().IMCClient == null)
                    return null;

                try
                {
                    var imcAssy = Assembly.Load("Imc");
                    if (imcAssy == null)
                    {
                        ErrorLogger.Log("NOAH", "Cannot load assembly IMC");
                        return null;
                    }
                    var imcCreatorType = imcAssy.GetType("Common.Imc.ImcCreator");
                    var imcCreator = Activator.CreateInstance(imcCreatorType) as IImcCreator;
                    if (standalone)
                    {
                        m_imcServerWrapper = imcCreator?.CreateStandaloneImcServerWrapper(moduleController);
                    }
                    else
                    {
                        m_imcServerWrapper = imcCreator?.CreateImcServerWrapper(ModuleApi.GetLaunchInfo().IMCClient, moduleController);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("NOAH", ex.ToString());
                    throw;
                }
            }
            return m_imcServerWrapper;
        }

        /// <summary>
        /// Passes straight through to a static setting on the converter, so every helper instance
        /// shares it.
        /// </summary>
        public IDictionary<ModuleId, short> PreferredDataFormats
        {
            get => NoahData.DataSetConverter.PreferredDataFormats;
            set => NoahData.DataSetConverter.PreferredDataFormats = value;
        }

        #endregion

    }

}
