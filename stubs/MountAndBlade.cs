// Stands in for the game's TaleWorlds.MountAndBlade: only the members that the mod and the host call.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// The base of a module's entry class, which the host creates from SubModule.xml and calls.
    /// </summary>
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        public virtual void OnGameLoaded(Game game, object initializerObject)
        {
        }
    }
}
