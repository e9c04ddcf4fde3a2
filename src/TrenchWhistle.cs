/*
 * While the item is held, each frame measures the distance from its mouth point to the player's
 * head and tracks when it enters and leaves that zone, buzzing the holding hand once on entry. A
 * trigger press inside the zone after the cooldown has run out calls BlowWhistle. BlowWhistle
 * restarts the cooldown, plays the sound, buzzes again, can emit an AI sound event, and can grant
 * power-ups to the player and to nearby Sosigs that share the player's IFF. The mouth-zone flag
 * and the cooldown timer carry over between frames, and OnDisable resets both.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TrenchWhistle: A physical whistle component.
/// Modular, data-driven component that can be added to any physical item prefab.
/// Automatically detects when the item is held in the user's hand and positioned at their mouth,
/// buzzes the hand upon mouth contact, and fires a data-driven sound when the trigger is pressed.
/// </summary>
public class TrenchWhistle : MonoBehaviour
{
    #region Configurable Fields

    [Tooltip("The physical object component of this whistle. If unassigned, searches this GameObject.")]
    public FVRPhysicalObject PhysicalObject;

    [Tooltip("Optional transform representing the mouth tip of the whistle. If unassigned, uses this transform.")]
    public Transform MouthPoint;

    [Tooltip("Audio event played when the whistle is blown.")]
    public AudioEvent WhistleAudioEvent;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// The test is inclusive: with 0.2, a mouth point exactly 0.2 m from the head position counts
    /// as inside the zone.
    /// </summary>
    [Tooltip("Distance threshold in meters to the player's head to consider the whistle in the mouth zone.")]
    public float MouthDistanceThreshold = 0.2f;

    /// <summary>
    /// Copied into the timer on each blow; with 1.5, no further blow fires until Update has
    /// subtracted 1.5 seconds of frame time.
    /// </summary>
    [Tooltip("Cooldown in seconds between whistle blows.")]
    public float CooldownDuration = 1.5f;

    [Tooltip("If enabled, blowing the whistle broadcasts an AI sonic event alerting nearby enemy Sosigs.")]
    public bool AlertsNearbySosigs = true;

    [Tooltip("Perceived sound loudness value for AI perception.")]
    public float SoundLoudness = 80f;

    [Tooltip("Maximum range in meters at which Sosigs can hear this whistle.")]
    public float SoundAlertDistance = 50f;

    [Tooltip("If enabled, applies a power-up buff to the player when the whistle is blown.")]
    public bool BuffPlayer = true;

    [Tooltip("The power-up type granted to the player.")]
    public PowerupType PlayerBuffType = PowerupType.QuadDamage;

    [Tooltip("Intensity level of the player power-up.")]
    public PowerUpIntensity PlayerIntensity = PowerUpIntensity.High;

    [Tooltip("Duration category of the player power-up.")]
    public PowerUpDuration PlayerDuration = PowerUpDuration.Short;

    /// <summary>
    /// Passed unchanged as the last argument of the player's ActivatePower call; the Sosig call
    /// takes no such value, so Sosigs use SosigDuration alone.
    /// </summary>
    [Tooltip("Optional duration in seconds overriding PlayerDuration. Use -1 for default duration.")]
    public float PlayerDurationOverride = -1f;

    [Tooltip("If enabled, applies a power-up buff to nearby allied Sosigs of the same IFF.")]
    public bool BuffAlliedSosigs = true;

    [Tooltip("Radius in meters to search for allied Sosigs to buff.")]
    public float SosigBuffRadius = 15f;

    /// <summary>
    /// The default ~0 selects every layer; colliders that lead to no SosigLink are discarded inside
    /// the search loop.
    /// </summary>
    [Tooltip("Layer mask used to query colliders for nearby Sosigs.")]
    public LayerMask SosigLayerMask = ~0;

    [Tooltip("The power-up type granted to allied Sosigs.")]
    public PowerupType SosigBuffType = PowerupType.QuadDamage;

    [Tooltip("Intensity level of the allied Sosig power-up.")]
    public PowerUpIntensity SosigIntensity = PowerUpIntensity.High;

    [Tooltip("Duration category of the allied Sosig power-up.")]
    public PowerUpDuration SosigDuration = PowerUpDuration.Short;

    #endregion

    #region Private State

    /// <summary>
    /// Holds the previous frame's result, so the entry buzz and the log messages fire only when the
    /// state changes, not on every frame spent at the mouth.
    /// </summary>
    private bool m_isInMouthZone = false;
    /// <summary>
    /// Counts down toward zero and may end slightly below it; a blow is allowed once it is zero or
    /// less.
    /// </summary>
    private float m_cooldownTimer = 0f;
    /// <summary>
    /// Cleared at the start of each search and filled with every live Sosig seen, so a Sosig with
    /// several colliders inside the sphere is handled only once.
    /// </summary>
    private HashSet<Sosig> m_nearbySosigs = new HashSet<Sosig>();

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        if (PhysicalObject == null)
        {
            PhysicalObject = GetComponent<FVRPhysicalObject>();
        }

        if (PhysicalObject == null)
        {
            // Only logs; Update then takes its early return every frame and the whistle never
            // works.
            Debug.LogError("[TrenchWhistle] Missing mandatory FVRPhysicalObject reference on " + gameObject.name);
        }
    }

    private void Update()
    {
        // Runs before the held check, so the cooldown keeps expiring while the whistle is dropped.
        if (m_cooldownTimer > 0f)
        {
            m_cooldownTimer -= Time.deltaTime;
        }

        // Letting go clears the flag, so raising the whistle to the mouth again after a re-grab
        // buzzes again.
        if (PhysicalObject == null || !PhysicalObject.IsHeld || PhysicalObject.m_hand == null)
        {
            m_isInMouthZone = false;
            return;
        }

        if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null)
        {
            m_isInMouthZone = false;
            return;
        }

        Vector3 mouthPos = MouthPoint != null ? MouthPoint.position : transform.position;
        float distanceToHead = Vector3.Distance(mouthPos, GM.CurrentPlayerBody.Head.position);

        if (distanceToHead <= MouthDistanceThreshold)
        {
            if (!m_isInMouthZone)
            {
                m_isInMouthZone = true;
                if (EnableDebugLogging)
                {
                    Debug.Log("[TrenchWhistle] Whistle entered mouth zone.");
                }

                if (PhysicalObject.m_hand.Buzzer != null)
                {
                    PhysicalObject.m_hand.Buzz(PhysicalObject.m_hand.Buzzer.Buzz_OnHoverInventorySlot);
                }
            }

            // Checked on every frame inside the zone, not just on entry, so a whistle kept at the
            // mouth can blow again once the cooldown expires.
            if (PhysicalObject.m_hand.Input.TriggerDown && m_cooldownTimer <= 0f)
            {
                BlowWhistle();
            }
        }
        else
        {
            if (m_isInMouthZone)
            {
                m_isInMouthZone = false;
                if (EnableDebugLogging)
                {
                    Debug.Log("[TrenchWhistle] Whistle exited mouth zone.");
                }
            }
        }
    }

    #endregion

    #region Whistle Logic

    /// <summary>
    /// Orchestrates the whistle effects: sound, buzz, AI perception, and buffs.
    /// </summary>
    private void BlowWhistle()
    {
        // Set before any effect runs, so the next frame's check in Update already blocks a repeat.
        m_cooldownTimer = CooldownDuration;

        if (EnableDebugLogging)
        {
            Debug.Log("[TrenchWhistle] Blowing whistle.");
        }

        // Play Audio
        if (WhistleAudioEvent != null)
        {
            // Sound and AI event come from this transform's position, not from MouthPoint.
            SM.PlayGenericSound(WhistleAudioEvent, transform.position);
        }

        // Buzz Primary Hand
        if (PhysicalObject.m_hand != null && PhysicalObject.m_hand.Buzzer != null)
        {
            PhysicalObject.m_hand.Buzz(PhysicalObject.m_hand.Buzzer.Buzz_GunShot);
        }

        // AI Sonic Perception
        if (AlertsNearbySosigs && GM.CurrentSceneSettings != null && GM.CurrentPlayerBody != null)
        {
            AIEntity perceivedEntity = null;
            // The first player entity is reported as the sound source; if the list is null or
            // empty, null is passed instead.
            if (GM.CurrentPlayerBody.PlayerEntities != null && GM.CurrentPlayerBody.PlayerEntities.Count > 0)
            {
                perceivedEntity = GM.CurrentPlayerBody.PlayerEntities[0];
            }

            if (EnableDebugLogging)
            {
                Debug.Log("[TrenchWhistle] Emitting AI sonic perception event.");
            }

            // The event carries the player's IFF together with the loudness and range set above.
            GM.CurrentSceneSettings.OnPerceiveableSound(
                SoundLoudness,
                SoundAlertDistance,
                transform.position,
                GM.CurrentPlayerBody.GetPlayerIFF(),
                perceivedEntity
            );
        }

        // Player Buff
        if (BuffPlayer && GM.CurrentPlayerBody != null)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[TrenchWhistle] Applying power-up buff to player.");
            }

            GM.CurrentPlayerBody.ActivatePower(
                PlayerBuffType,
                PlayerIntensity,
                PlayerDuration,
                false,
                false,
                PlayerDurationOverride
            );
        }

        // Allied Sosig Buff
        if (BuffAlliedSosigs && GM.CurrentPlayerBody != null)
        {
            // The player body is required because the search reads the player's IFF from it.
            BuffNearbyAlliedSosigs();
        }
    }

    /// <summary>
    /// Finds nearby living allied Sosigs within the configured radius and applies power-up buffs.
    /// </summary>
    private void BuffNearbyAlliedSosigs()
    {
        m_nearbySosigs.Clear();
        Vector3 origin = transform.position;

        // Trigger colliders are ignored, so only solid colliders within the radius are considered.
        Collider[] hits = Physics.OverlapSphere(origin, SosigBuffRadius, SosigLayerMask, QueryTriggerInteraction.Ignore);
        int iff = GM.CurrentPlayerBody.GetPlayerIFF();

        for (int i = 0; i < hits.Length; i++)
        {
            Collider col = hits[i];
            // The SosigLink is looked up on the rigidbody's object, so colliders without an
            // attached rigidbody are skipped.
            if (col == null || col.attachedRigidbody == null)
                continue;

            SosigLink link = col.attachedRigidbody.gameObject.GetComponent<SosigLink>();
            if (link == null || link.S == null)
                continue;

            Sosig sosig = link.S;
            if (sosig.BodyState == Sosig.SosigBodyState.Dead)
                continue;

            // The Sosig is recorded before the IFF test, so an enemy reached again through another
            // collider is also skipped early.
            if (m_nearbySosigs.Contains(sosig))
                continue;

            m_nearbySosigs.Add(sosig);

            // Only an exact IFF match is buffed: with player IFF 0, Sosigs with IFF 0 get the
            // power-up and those with IFF 1 are passed over.
            if (sosig.GetIFF() == iff)
            {
                if (EnableDebugLogging)
                {
                    Debug.Log("[TrenchWhistle] Buffing allied Sosig: " + sosig.gameObject.name);
                }

                sosig.ActivatePower(
                    SosigBuffType,
                    SosigIntensity,
                    SosigDuration,
                    false,
                    false
                );
            }
        }
    }

    #endregion

    #region Disable / Reset

    /// <summary>
    /// Clearing the timer lets a re-enabled whistle blow at once, and clearing the flag makes the
    /// next mouth entry buzz again.
    /// </summary>
    private void OnDisable()
    {
        m_isInMouthZone = false;
        m_cooldownTimer = 0f;
    }

    #endregion
}
