// A plain stand-in for the game Valheim, which cannot run here: the classes that ValtaVio.cs patches, each
// patched method under its name, and the state that the patches read and write. Global namespace, as in the game.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game classes that the plug-in's patches target and the tests drive, with their state kept as
/// public fields and most patched methods left empty, so a run shows only whether a patch let them
/// through. Awake fills each component's ZNetView from its own GameObject. ZNetScene, GameCamera
/// and WearNTear record themselves in static state when added. A ZNetView is valid only with a ZDO,
/// and is owned when the ZDO's m_owner equals the static m_sessionID, 1. ZDO values are keyed by
/// string.GetHashCode, which matches the ZSyncTransform hash fields.
/// </summary>
public enum LiquidType { Water }

public interface IWaterInteractable
{
    Transform GetTransform();
    void SetLiquidLevel(float level, LiquidType type, Component liquidObj);
}

public record struct ZDOID(long UserID, uint ID)
{
    public static readonly ZDOID None = default;
}

public class ZDO
{
    public long m_owner;
    public Vector3 m_position;
    public Dictionary<int, object> m_values = new Dictionary<int, object>();

    public void SetPosition(Vector3 pos) => m_position = pos;

    public void Set(int hash, object value) => m_values[hash] = value;

    public float GetFloat(string name, float defaultValue) => m_values.TryGetValue(name.GetHashCode(), out object value) ? (float)value : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    public static long m_sessionID = 1;
    public ZDO m_zdo;

    public void Awake() { }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool HasOwner() => m_zdo.m_owner != 0;

    public bool IsOwner() => m_zdo.m_owner == m_sessionID;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public void Awake() => instance = this;

    public void Destroy(GameObject go) => Object.Destroy(go);
}

public class Character : MonoBehaviour, IWaterInteractable
{
    public float m_liquidLevel;
    public LiquidType m_liquidType;
    public Component m_liquid;
    public ZDOID m_parent = ZDOID.None;
    public string m_attachJoint = "";
    public Vector3 m_relativePosition, m_relativeVelocity;

    public Transform GetTransform() => this ? transform : null;

    public void SetLiquidLevel(float level, LiquidType type, Component liquidObj) => (m_liquidLevel, m_liquidType, m_liquid) = (level, type, liquidObj);

    public bool GetRelativePosition(out ZDOID parent, out string attachJoint, out Vector3 relativePos, out Vector3 relativeVel)
    {
        (parent, attachJoint, relativePos, relativeVel) = (m_parent, m_attachJoint, m_relativePosition, m_relativeVelocity);
        return parent != ZDOID.None;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public static List<Player> m_players = new List<Player>();
    public Ship m_standingOnShip;

    public Ship GetStandingOnShip() => m_standingOnShip;
}

public class Ship : MonoBehaviour { }

public class PlayerController : MonoBehaviour { }

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public void Awake() => instance = this;
}

public class WaterVolume : MonoBehaviour
{
    public List<IWaterInteractable> m_inWater = new List<IWaterInteractable>();

    public void Update() { }
}

public class Fireplace : MonoBehaviour
{
    public ZNetView m_nview;
    public GameObject m_enabledObject, m_enabledObjectHigh, m_enabledObjectLow;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void UpdateState() { }
}

public class Fish : MonoBehaviour
{
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void FixedUpdate() { }
}

public class RandomFlyingBird : MonoBehaviour
{
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void FixedUpdate() { }
}

public class Windmill : MonoBehaviour
{
    public float m_power = 1f;

    public void Update() { }

    public float GetPowerOutput() => m_power;
}

public class WearNTear : MonoBehaviour
{
    static readonly List<WearNTear> s_allInstances = new List<WearNTear>();
    public ZNetView m_nview;
    public bool m_noSupportWear = true, m_removable = true;
    public float m_health = 1000f, m_support;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_allInstances.Add(this);
    }

    public static List<WearNTear> GetAllInstaces() => s_allInstances;

    public bool ShouldUpdate() => true;

    public void UpdateWear() { }

    public void UpdateVisual() { }

    public void UpdateSupport() { }

    public bool HaveSupport() => m_support > 0f;

    public bool CanBeRemoved() => m_removable;

    public void ApplyDamage(float damage) => m_health -= damage;
}

public class WearNTearUpdater : MonoBehaviour
{
    public void Awake() { }
}

public class ZSyncAnimation : MonoBehaviour
{
    public void FixedUpdate() { }
}

public class ZSyncTransform : MonoBehaviour
{
    public static int m_velHash = "vel".GetHashCode(), m_parentIDHash = "parentID".GetHashCode(), m_attachJointHash = "attachJoint".GetHashCode(), m_relPosHash = "relPos".GetHashCode();
    public ZNetView m_nview;
    public Character m_character;
    public bool m_syncPosition = true, m_characterParentSync;
    public Vector3 m_velocity;

    public void Awake() => (m_nview, m_character) = (GetComponent<ZNetView>(), GetComponent<Character>());

    public void FixedUpdate() { }

    public void LateUpdate() { }

    public Vector3 GetPosition() => transform.position;

    public Vector3 GetVelocity() => m_velocity;
}

public class EnvSetup
{
    public GameObject[] m_psystems = new GameObject[0];
}

public class EnvMan : MonoBehaviour
{
    public List<EnvSetup> m_environments = new List<EnvSetup>();

    public void Awake() { }

    public void UpdateWind() { }
}

public class Thunder : MonoBehaviour
{
    public void Update() { }
}

public class ParticleDecal : MonoBehaviour
{
    public void OnParticleCollision(GameObject other) { }
}

public class WaterTrigger : MonoBehaviour
{
    public void Update() { }
}

public class ClutterSystem : MonoBehaviour
{
    public void LateUpdate() { }
}

public class SmokeSpawner : MonoBehaviour
{
    public void Update() { }
}

public class MistEmitter : MonoBehaviour
{
    public void Update() { }
}

public class DistantFogEmitter : MonoBehaviour
{
    public void Update() { }
}

public class Ragdoll : MonoBehaviour
{
    public void FixedUpdate() { }
}

public class InstanceRenderer : MonoBehaviour
{
    public void Update() { }
}

public class StaticPhysics : MonoBehaviour
{
    public void SUpdate() { }
}

public class Floating : MonoBehaviour
{
    public void FixedUpdate() { }
}

public class FootStep : MonoBehaviour
{
    public void Update() { }
}

public class ReflectionUpdate : MonoBehaviour
{
    public void Update() { }
}

public class Raven : MonoBehaviour
{
    public void Update() { }
}

public class Tail : MonoBehaviour
{
    public void LateUpdate() { }
}

public class LightFlicker : MonoBehaviour
{
    public void Update() { }
}

public class MeleeWeaponTrail : MonoBehaviour
{
    public void FixedUpdate() { }
}
