// Stand-in for the game's mod API (the Mafi assemblies), which is not on this machine and is not
// rebuilt here. It holds only what the mod calls, plus what a host needs to load the mod: the
// types keep the values they are given and do no game work.
using System.Collections.Generic;
using System.Linq;

namespace Mafi
{
    /// <summary>Fixed-point number; keeps the raw integer it was given.</summary>
    public readonly struct Fix32
    {
        private Fix32(int rawValue)
        {
            RawValue = rawValue;
        }

        public int RawValue { get; }

        public static Fix32 FromRaw(int rawValue) => new Fix32(rawValue);

        /// <summary>A whole number; the stand-in keeps 1024 raw steps a unit.</summary>
        public static Fix32 FromInt(int value) => new Fix32(value * 1024);
    }

    public readonly struct Tile2f
    {
        public Tile2f(Fix32 x, Fix32 y)
        {
            X = x;
            Y = y;
        }

        public Fix32 X { get; }
        public Fix32 Y { get; }
    }

    public readonly struct HeightTilesF
    {
        public HeightTilesF(Fix32 value)
        {
            Value = value;
        }

        public Fix32 Value { get; }
    }

    public readonly struct RelTile1f
    {
        public RelTile1f(Fix32 value)
        {
            Value = value;
        }

        public Fix32 Value { get; }
    }

    public readonly struct AngleDegrees1f
    {
        private AngleDegrees1f(Fix32 degrees)
        {
            Degrees = degrees;
        }

        public Fix32 Degrees { get; }

        public static AngleDegrees1f FromDegrees(Fix32 degrees) => new AngleDegrees1f(degrees);
    }

    public readonly struct Option<T>
    {
        public static Option<T> None => default;
    }

    public readonly struct VersionSlim
    {
    }

    public sealed class DependencyResolverBuilder
    {
    }

    /// <summary>Resolves the instances that the game registered, by their type.</summary>
    public sealed class DependencyResolver
    {
        private readonly List<object> m_instances;

        public DependencyResolver(params object[] instances)
        {
            m_instances = instances.ToList();
        }

        public bool TryResolve<T>(out T instance)
        {
            foreach (object candidate in m_instances)
            {
                if (candidate is T match)
                {
                    instance = match;
                    return true;
                }
            }

            instance = default;
            return false;
        }
    }
}

namespace Mafi.Collections
{
    public sealed class Dict<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}

namespace Mafi.Core.Game
{
    public interface IConfig
    {
    }
}

namespace Mafi.Core.Prototypes
{
    public sealed class ProtosDb
    {
    }
}

namespace Mafi.Core.Mods
{
    using Mafi.Core.Game;

    /// <summary>What the game calls on a mod, in the order a host calls it.</summary>
    public interface IMod
    {
        ModManifest Manifest { get; }
        bool IsUiOnly { get; }
        Option<IConfig> ModConfig { get; }
        ModJsonConfig JsonConfig { get; }
        void RegisterPrototypes(ProtoRegistrator registrar);
        void RegisterDependencies(DependencyResolverBuilder builder, Mafi.Core.Prototypes.ProtosDb protosDb, bool gameWasLoaded);
        void EarlyInit(DependencyResolver resolver);
        void Initialize(DependencyResolver resolver, bool gameLoaded);
        void MigrateJsonConfig(VersionSlim version, Mafi.Collections.Dict<string, object> data);
    }

    public sealed class ModManifest
    {
    }

    public sealed class ModJsonConfig
    {
        public ModJsonConfig(IMod mod)
        {
        }
    }

    public sealed class ProtoRegistrator
    {
    }
}

namespace Mafi.Core.UiState
{
    /// <summary>
    /// The game's camera state. The pose lives in five auto-properties, whose backing fields the mod
    /// also writes; CameraPose reads and writes them.
    /// </summary>
    public sealed class UiCameraState
    {
        public Tile2f PivotPosition { get; private set; }
        public HeightTilesF PivotHeight { get; private set; }
        public RelTile1f OrbitRadius { get; private set; }
        public AngleDegrees1f YawAngle { get; private set; }
        public AngleDegrees1f PitchAngle { get; private set; }

        public Pose CameraPose
        {
            get => new Pose(PivotPosition, PivotHeight, OrbitRadius, YawAngle, PitchAngle);
            set
            {
                PivotPosition = value.PivotPosition;
                PivotHeight = value.PivotHeight;
                OrbitRadius = value.OrbitRadius;
                YawAngle = value.YawAngle;
                PitchAngle = value.PitchAngle;
            }
        }

        public readonly struct Pose
        {
            public Pose(Tile2f pivotPosition, HeightTilesF pivotHeight, RelTile1f orbitRadius, AngleDegrees1f yawAngle, AngleDegrees1f pitchAngle)
            {
                PivotPosition = pivotPosition;
                PivotHeight = pivotHeight;
                OrbitRadius = orbitRadius;
                YawAngle = yawAngle;
                PitchAngle = pitchAngle;
            }

            public Tile2f PivotPosition { get; }
            public HeightTilesF PivotHeight { get; }
            public RelTile1f OrbitRadius { get; }
            public AngleDegrees1f YawAngle { get; }
            public AngleDegrees1f PitchAngle { get; }
        }
    }
}
