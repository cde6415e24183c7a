/*
 * Declares how the suite reaches the Noah host. INoahHelper names the module by vendor, module id,
 * name and device type, connects, registers the module and makes its database. IImcCreator wraps
 * the suite's module controller in an IMC server object, with or without an IMC client.
 * INoahHelper is disposable, and the example holds it in a using block.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>
    /// The suite's door to the Noah host: module identity, connection, registration and IMC.
    /// </summary>
    public interface INoahHelper : IDisposable
    {
        IDatabase CreateDatabase();
        short VendorId { get; set; }
        short ModuleId { get; set; }
        string ModuleName { get; set; }
        short DeviceType { get; set; }
        int VendorModuleId { get; }
        bool IsVendorEqual(int noahModuleId);
        bool IsModuleEqual(int noahModuleId);
        bool IsModuleEqualOrGreater(int noahModuleId);
        bool IsAvant(int noahModuleId);
        ConnectionResult Connect();
        void Disconnect();
        bool IsNoahInstalled { get; }
        bool RegisterModule(short manufactureId, short moduleId, string moduleName, string version, ModuleId[] supportedModules = null, bool interactive = false);
        bool IsLauchedWithImc { get; }
        /// <summary>
        /// NoahSession.Save uses this for a new action's data type code, so the code depends on the
        /// ear as well as the module.
        /// </summary>
        short ModuleIdToNoahCode(ModuleId moduleId, Earside earside);
        void UnRegisterModule(short manufactureId, short moduleId);
        byte[] GetUserData(IDatabase database);
        void SetUserData(IDatabase database, byte[] data);
        string GetUserName(IDatabase database);
        object CreateImcServerWrapper(IModuleController moduleController, bool standalone = false);
        IDictionary<ModuleId, short> PreferredDataFormats { get; set; }
    }

    /// <summary>
    /// The suite's module controller; the suite hands it in.
    /// </summary>
    public interface IModuleController
    {
    }

    public interface IImcCreator
    {
        object CreateImcServerWrapper(object imcClient, IModuleController moduleController);
        /// <summary>
        /// ImcCreator builds the standalone wrapper with a null IMC client.
        /// </summary>
        object CreateStandaloneImcServerWrapper(IModuleController moduleController);
    }
}
