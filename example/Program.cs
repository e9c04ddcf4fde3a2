// Plays the host's part for TrenchWhistle through the stand-ins in stubs/: a scene, a whistle item and
// its frames. What the whistle and the stand-ins print is the output.
using System;
using FistVR;
using UnityEngine;

// The head stands at height 1.7; the mouth position used below lies about 0.14 from it, and the
// belt position about 0.73.
GameObject head = new GameObject("Head");
head.transform.position = new Vector3(0f, 1.7f, 0f);
FVRPlayerBody player = new GameObject("Player").AddComponent<FVRPlayerBody>();
player.Head = head.transform;
// The player's IFF of 1 matches the Sosigs added with 1 below and differs from the hostile one
// with 2.
player.IFF = 1;
// The first entry in PlayerEntities is the source that the whistle names in the perceivable sound
// event, as the tests' expected output shows.
player.PlayerEntities.Add(new GameObject("PlayerEntity").AddComponent<AIEntity>());
GM.CurrentPlayerBody = player;
GM.CurrentSceneSettings = new GameObject("SceneSettings").AddComponent<FVRSceneSettings>();
FVRViveHand hand = new GameObject("RightHand").AddComponent<FVRViveHand>();
// The Buzzer must be set because the whistle reads its haptic profile names from it.
hand.Buzzer = new HandBuzzer();

// Measured from the mouth position, the near, hostile and dead Sosigs sit about 3 away and the far
// ally about 30 away.
AddSosig("NearAlly", 1, Sosig.SosigBodyState.Alive, new Vector3(3f, 1f, 0f));
AddSosig("Hostile", 2, Sosig.SosigBodyState.Alive, new Vector3(-3f, 1f, 0f));
AddSosig("DeadAlly", 1, Sosig.SosigBodyState.Dead, new Vector3(0f, 1f, 3f));
AddSosig("FarAlly", 1, Sosig.SosigBodyState.Alive, new Vector3(30f, 1f, 0f));

GameObject item = new GameObject("Whistle");
FVRPhysicalObject physicalObject = item.AddComponent<FVRPhysicalObject>();
TrenchWhistle whistle = item.AddComponent<TrenchWhistle>();
whistle.WhistleAudioEvent = new AudioEvent();
whistle.EnableDebugLogging = true;
Vector3 belt = new Vector3(0.2f, 1f, 0f);
Vector3 mouth = new Vector3(0f, 1.6f, 0.1f);

// Both the held flag and the hand must be set before the frames, because the hand carries the
// trigger input and receives the buzzes.
physicalObject.IsHeld = true;
physicalObject.m_hand = hand;
Frame("held at the belt", belt, false, 0.1f);
Frame("raised to the mouth", mouth, false, 0.1f);
Frame("kept at the mouth", mouth, false, 0.1f);
Frame("trigger pressed", mouth, true, 0.1f);
// This press comes only 0.1 after the last blow, so it falls inside the cooldown and is ignored.
Frame("trigger pressed again at once", mouth, true, 0.1f);
// This frame's deltaTime is the whole CooldownDuration, so the countdown runs out and the next
// press plays again.
Frame("cooldown passes", mouth, false, whistle.CooldownDuration);
Frame("trigger pressed after the cooldown", mouth, true, 0.1f);
Frame("lowered to the belt", belt, false, 0.1f);
physicalObject.IsHeld = false;
physicalObject.m_hand = null;
Frame("dropped", belt, false, 0.1f);
Console.WriteLine("-- disabled");
whistle.enabled = false;

void Frame(string step, Vector3 position, bool triggerDown, float deltaTime)
{
    Console.WriteLine("-- " + step);
    item.transform.position = position;
    hand.Input.TriggerDown = triggerDown;
    Time.deltaTime = deltaTime;
    // SendMessage calls a parameterless Update on every component of the item, so TrenchWhistle
    // runs exactly one frame.
    item.SendMessage("Update");
}

void AddSosig(string name, int iff, Sosig.SosigBodyState state, Vector3 position)
{
    Sosig sosig = new GameObject(name).AddComponent<Sosig>();
    sosig.IFF = iff;
    sosig.BodyState = state;
    // Each Sosig gets two linked parts, each with a Rigidbody and a Collider, half a unit apart,
    // so a sphere around the mouth can hit the same Sosig twice.
    for (int i = 0; i < 2; i++)
    {
        GameObject part = new GameObject(name + "Part" + i);
        part.transform.position = new Vector3(position.x, position.y + i * 0.5f, position.z);
        part.AddComponent<Rigidbody>();
        part.AddComponent<Collider>();
        part.AddComponent<SosigLink>().S = sosig;
    }
}
