using System;
using System.IO;
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

/// <summary>One class, so that the tests of the stand-ins' static state run one at a time.</summary>
public class TrenchWhistleTests : IDisposable
{
    private const string EntryBuzz = "Hand.Buzz(Buzz_OnHoverInventorySlot)";
    /// <summary>
    /// The position is the Mouth point where Frame puts the item, and AudioEvent prints as its type
    /// name through the default ToString.
    /// </summary>
    private const string Sound = "SM.PlayGenericSound(FistVR.AudioEvent, (0, 1.6, 0))";
    /// <summary>
    /// Mouth lies 0.1 below the head at 1.7 and inside the zone, while Belt lies 0.7 below it and
    /// outside the zone.
    /// </summary>
    private static readonly Vector3 Mouth = new Vector3(0f, 1.6f, 0f);
    private static readonly Vector3 Belt = new Vector3(0f, 1f, 0f);

    /// <summary>
    /// The original writer is kept before SetOut so that Dispose can put it back.
    /// </summary>
    private readonly TextWriter m_console = Console.Out;
    private readonly StringWriter m_output = new StringWriter();
    private readonly FVRViveHand m_hand;
    private readonly FVRPhysicalObject m_physicalObject;
    private readonly TrenchWhistle m_whistle;
    /// <summary>
    /// This field is not readonly because the Attach test swaps in a bare object, and Frame then
    /// drives that object instead.
    /// </summary>
    private GameObject m_item = new GameObject("Whistle");

    public TrenchWhistleTests()
    {
        Console.SetOut(m_output);
        // Collider.Awake adds every new collider to this static list, so without clearing it the
        // Sosigs from an earlier test would still show up in overlap results.
        Physics.SceneColliders.Clear();
        FVRPlayerBody player = new GameObject("Player").AddComponent<FVRPlayerBody>();
        player.Head = new GameObject("Head").transform;
        player.Head.position = new Vector3(0f, 1.7f, 0f);
        player.IFF = 1;
        player.PlayerEntities.Add(new GameObject("PlayerEntity").AddComponent<AIEntity>());
        GM.CurrentPlayerBody = player;
        GM.CurrentSceneSettings = new GameObject("Scene").AddComponent<FVRSceneSettings>();
        m_hand = new GameObject("Hand").AddComponent<FVRViveHand>();
        m_hand.Buzzer = new HandBuzzer();
        // FVRPhysicalObject is added before TrenchWhistle, so it already exists when the whistle's
        // Awake runs on AddComponent.
        m_physicalObject = m_item.AddComponent<FVRPhysicalObject>();
        m_physicalObject.IsHeld = true;
        m_physicalObject.m_hand = m_hand;
        m_whistle = m_item.AddComponent<TrenchWhistle>();
        m_whistle.WhistleAudioEvent = new AudioEvent();
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
    }

    /// <summary>Plays one frame with the item at the position and returns what it printed.</summary>
    private string Frame(Vector3 position, bool triggerDown = false, float deltaTime = 0.1f)
    {
        m_output.GetStringBuilder().Clear();
        m_item.transform.position = position;
        m_hand.Input.TriggerDown = triggerDown;
        Time.deltaTime = deltaTime;
        m_item.SendMessage("Update");
        return m_output.ToString();
    }

    private static Sosig AddSosig(string name, int iff, Sosig.SosigBodyState state, float x)
    {
        Sosig sosig = new GameObject(name).AddComponent<Sosig>();
        sosig.IFF = iff;
        sosig.BodyState = state;
        for (int i = 0; i < 2; i++)
        {
            // Both parts, at heights 0 and 1, link to the same Sosig, so an overlap usually
            // returns that Sosig twice.
            GameObject part = new GameObject(name + "Part");
            part.transform.position = new Vector3(x, i, 0f);
            part.AddComponent<Rigidbody>();
            part.AddComponent<Collider>();
            part.AddComponent<SosigLink>().S = sosig;
        }
        return sosig;
    }

    [Fact]
    public void Attach_FindsPhysicalObjectElseLogsErrorAndFramesDoNothing()
    {
        Assert.Contains(Sound, Frame(Mouth, true));

        m_output.GetStringBuilder().Clear();
        m_item = new GameObject("Bare");
        m_item.AddComponent<TrenchWhistle>();
        Assert.Contains("[TrenchWhistle] Missing mandatory FVRPhysicalObject reference on Bare", m_output.ToString());
        Assert.Equal("", Frame(Mouth, true));
    }

    [Fact]
    public void MouthZone_BuzzesOnEachEntryOnlyWhileHeld()
    {
        Assert.Equal("", Frame(Belt));
        Assert.Equal(EntryBuzz + "\n", Frame(Mouth));
        // Staying in the zone does not buzz again; only leaving and coming back buzzes again.
        Assert.Equal("", Frame(Mouth));
        Frame(Belt);
        Assert.Contains(EntryBuzz, Frame(Mouth));
        // While the item is not held, even a frame at the mouth is silent, and regaining the hold
        // counts as a fresh entry.
        m_physicalObject.IsHeld = false;
        Assert.Equal("", Frame(Mouth));
        m_physicalObject.IsHeld = true;
        Assert.Contains(EntryBuzz, Frame(Mouth));
    }

    [Fact]
    public void MouthZone_MeasuresFromTheMouthPoint()
    {
        m_whistle.MouthPoint = new GameObject("Tip").transform;
        m_whistle.MouthPoint.position = Belt;
        // With the item at the mouth but MouthPoint at the belt there is no buzz, and the reverse
        // setup gives the buzz, so the distance is taken from MouthPoint and not from the item.
        Assert.Equal("", Frame(Mouth));
        m_whistle.MouthPoint.position = Mouth;
        Assert.Contains(EntryBuzz, Frame(Belt));
    }

    [Fact]
    public void Blow_InTheZonePlaysSoundAndBuzzesGunShot()
    {
        Assert.Equal("", Frame(Belt, true));
        string blow = Frame(Mouth, true);
        Assert.Contains(Sound, blow);
        Assert.Contains("Hand.Buzz(Buzz_GunShot)", blow);
    }

    [Fact]
    public void Cooldown_IgnoresPressesUntilRunDownEvenWhileDropped()
    {
        Frame(Mouth, true);
        // A press 1 second after the blow is still refused; after a further 0.5 spent dropped, a
        // press with no added time plays, so the countdown keeps running while the item is not
        // held.
        Assert.DoesNotContain(Sound, Frame(Mouth, true, 1f));
        m_physicalObject.IsHeld = false;
        Frame(Belt, false, 0.5f);
        m_physicalObject.IsHeld = true;
        Assert.Contains(Sound, Frame(Mouth, true, 0f));
    }

    [Fact]
    public void Alert_RaisesSoundEventFromTheFirstPlayerEntityOrNull()
    {
        m_whistle.SoundLoudness = 60f;
        m_whistle.SoundAlertDistance = 30f;
        // The expected arguments are the loudness of 60, the distance of 30, the item's position,
        // the player's IFF of 1 and the first player entity's name.
        Assert.Contains("Scene.OnPerceiveableSound(60, 30, (0, 1.6, 0), 1, PlayerEntity)", Frame(Mouth, true));
        GM.CurrentPlayerBody.PlayerEntities.Clear();
        Assert.Contains("Scene.OnPerceiveableSound(60, 30, (0, 1.6, 0), 1, null)", Frame(Mouth, true, 2f));
        m_whistle.AlertsNearbySosigs = false;
        Assert.DoesNotContain("OnPerceiveableSound", Frame(Mouth, true, 2f));
    }

    [Fact]
    public void PlayerBuff_ActivatesPowerWithTheOverrideUnlessOff()
    {
        m_whistle.PlayerDurationOverride = 30f;
        Assert.Contains("Player.ActivatePower(QuadDamage, High, Short, False, False, 30)", Frame(Mouth, true));
        m_whistle.BuffPlayer = false;
        Assert.DoesNotContain("ActivatePower", Frame(Mouth, true, 2f));
    }

    [Fact]
    public void AlliedBuff_PowersEachLivingAllyInTheRadiusOnce()
    {
        // The player buff is off so that the only ActivatePower lines come from Sosigs.
        m_whistle.BuffPlayer = false;
        AddSosig("Ally", 1, Sosig.SosigBodyState.Alive, 3f);
        AddSosig("Hostile", 2, Sosig.SosigBodyState.Alive, 3f);
        AddSosig("DeadAlly", 1, Sosig.SosigBodyState.Dead, 3f);
        // Ally's parts lie about 3.1 and 3.4 from the mouth and are powered, while FarAlly's lie
        // about 16 away and are not.
        AddSosig("FarAlly", 1, Sosig.SosigBodyState.Alive, 16f);
        GameObject bodiless = new GameObject("Bodiless");
        bodiless.AddComponent<Collider>();
        // The Bodiless collider sits at the origin, well within the radius, but has no Rigidbody,
        // and its Sosig's own parts lie 20 away, so BodilessAlly stays unpowered; the Unlinked
        // collider has a Rigidbody but no SosigLink.
        bodiless.AddComponent<SosigLink>().S = AddSosig("BodilessAlly", 1, Sosig.SosigBodyState.Alive, 20f);
        new GameObject("Unlinked").AddComponent<Rigidbody>().gameObject.AddComponent<Collider>();

        string[] powered = Frame(Mouth, true).Split('\n').Where(line => line.Contains("ActivatePower")).ToArray();
        Assert.Equal(new[] { "Ally.ActivatePower(QuadDamage, High, Short, False, False)" }, powered);
        m_whistle.BuffAlliedSosigs = false;
        Assert.DoesNotContain("ActivatePower", Frame(Mouth, true, 2f));
    }

    [Fact]
    public void Disable_ResetsTheZoneAndTheCooldown()
    {
        Frame(Mouth, true);
        m_whistle.enabled = false;
        m_whistle.enabled = true;
        string next = Frame(Mouth, true);
        Assert.Contains(EntryBuzz, next);
        Assert.Contains(Sound, next);
    }

    [Fact]
    public void DebugLogging_WritesTheWhistlesLinesOnlyWhenOn()
    {
        AddSosig("Ally", 1, Sosig.SosigBodyState.Alive, 3f);
        // Debug logging is off by default, so neither the blow nor leaving the zone prints a
        // prefixed line.
        Assert.DoesNotContain("[TrenchWhistle]", Frame(Mouth, true) + Frame(Belt));
        m_whistle.EnableDebugLogging = true;
        // The Belt frame after the mouth frame produces the exit line; the deltaTime of 2 clears
        // the cooldown from the earlier blow.
        string logged = Frame(Mouth, true, 2f) + Frame(Belt);
        foreach (string line in new[] { "Whistle entered mouth zone.", "Blowing whistle.", "Emitting AI sonic perception event.",
            "Applying power-up buff to player.", "Buffing allied Sosig: Ally", "Whistle exited mouth zone." })
        {
            Assert.Contains("[TrenchWhistle] " + line, logged);
        }
    }
}
