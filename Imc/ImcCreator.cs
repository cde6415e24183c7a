using Common.Interfaces.ModuleInterface;

namespace Common.Imc
{
    /// <summary>
    /// Made by name from the Imc assembly (NoahHelper.CreateImcServerWrapper).
    /// </summary>
    public class ImcCreator : IImcCreator
    {
        public object CreateImcServerWrapper(object imcClient, IModuleController moduleController)
        {
            return new ImcServerWrapper(imcClient, moduleController);
        }

        public object CreateStandaloneImcServerWrapper(IModuleController moduleController)
        {
            return new ImcServerWrapper(null, moduleController);
        }
    }

    /// <summary>
    /// Joins the IMC client that launched the module to the suite's module controller; standalone
    /// it has no client.
    /// </summary>
    public class ImcServerWrapper
    {
        public ImcServerWrapper(object imcClient, IModuleController moduleController)
        {
            ImcClient = imcClient;
            ModuleController = moduleController;
        }

        public object ImcClient { get; }

        public IModuleController ModuleController { get; }
    }
}
