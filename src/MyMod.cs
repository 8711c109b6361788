/*
 * Serves as the entry point for a UI-only mod that registers no prototypes or dependencies and
 * carries no config. Its only runtime work is creating the camera bookmarks window in Initialize
 * and destroying it in Dispose.
 */
using System;
using Mafi;
using Mafi.Core.Mods;

namespace MyFirstMod
{
    public sealed class MyMod : IMod, IDisposable
    {
        public ModManifest Manifest { get; }

        public bool IsUiOnly => true;

        /// <summary>
        /// No config object is offered; JsonConfig is the mod's only configuration.
        /// </summary>
        public Option<Mafi.Core.Game.IConfig> ModConfig => Option<Mafi.Core.Game.IConfig>.None;

        public ModJsonConfig JsonConfig { get; }

        public MyMod(ModManifest manifest)
        {
            Manifest = manifest;
            JsonConfig = new ModJsonConfig(this);
        }

        public void RegisterPrototypes(ProtoRegistrator registrar)
        {
        }

        public void RegisterDependencies(
          DependencyResolverBuilder builder,
          Mafi.Core.Prototypes.ProtosDb protosDb,
          bool gameWasLoaded)
        {
        }

        public void Initialize(DependencyResolver resolver, bool gameLoaded)
        {
            // Runs whether or not a save was loaded, since gameLoaded is ignored.
            CameraBookmarksWindow.Create(resolver);
        }

        public void EarlyInit(DependencyResolver resolver) { }

        public void MigrateJsonConfig(VersionSlim version, Mafi.Collections.Dict<string, object> data) { }

        public void Dispose()
        {
            // Undoes the Create call made in Initialize.
            CameraBookmarksWindow.Destroy();
        }
    }
}
