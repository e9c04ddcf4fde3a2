// Plain stand-in for the FistVR members that TrenchWhistle uses; the game is not rebuilt here. What it
// sets is a plain field; each call that stands for an effect prints its object, name and arguments.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum PowerupType
    {
        QuadDamage
    }

    public enum PowerUpIntensity
    {
        High
    }

    public enum PowerUpDuration
    {
        Short
    }

    public class FVRPhysicalObject : MonoBehaviour
    {
        public bool IsHeld;
        public FVRViveHand m_hand;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public HandBuzzer Buzzer;

        public void Buzz(string profile)
        {
            Effect.Print(gameObject.name, "Buzz", profile);
        }
    }

    public class HandInput
    {
        /// <summary>The trigger was pressed this frame.</summary>
        public bool TriggerDown;
    }

    /// <summary>The hand's haptic profiles.</summary>
    public class HandBuzzer
    {
        public string Buzz_OnHoverInventorySlot = "Buzz_OnHoverInventorySlot";
        public string Buzz_GunShot = "Buzz_GunShot";
    }

    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRSceneSettings CurrentSceneSettings;
    }

    public class AIEntity : MonoBehaviour
    {
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        public List<AIEntity> PlayerEntities = new List<AIEntity>();
        public int IFF;

        public int GetPlayerIFF()
        {
            return IFF;
        }

        public void ActivatePower(PowerupType type, PowerUpIntensity intensity, PowerUpDuration duration, bool firstFlag, bool secondFlag, float durationOverride)
        {
            Effect.Print(gameObject.name, "ActivatePower", type, intensity, duration, firstFlag, secondFlag, durationOverride);
        }
    }

    public class FVRSceneSettings : MonoBehaviour
    {
        public void OnPerceiveableSound(float loudness, float maxDistance, Vector3 position, int iff, AIEntity source)
        {
            Effect.Print(gameObject.name, "OnPerceiveableSound", loudness, maxDistance, position, iff,
                source == null ? "null" : source.gameObject.name);
        }
    }

    public class AudioEvent
    {
    }

    public static class SM
    {
        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 position)
        {
            Effect.Print("SM", "PlayGenericSound", audioEvent, position);
        }
    }

    public class Sosig : MonoBehaviour
    {
        public enum SosigBodyState
        {
            Alive,
            Dead
        }

        public SosigBodyState BodyState;
        public int IFF;

        public int GetIFF()
        {
            return IFF;
        }

        public void ActivatePower(PowerupType type, PowerUpIntensity intensity, PowerUpDuration duration, bool firstFlag, bool secondFlag)
        {
            Effect.Print(gameObject.name, "ActivatePower", type, intensity, duration, firstFlag, secondFlag);
        }
    }

    /// <summary>Sits on each body part of a Sosig beside its Rigidbody and Collider.</summary>
    public class SosigLink : MonoBehaviour
    {
        public Sosig S;
    }

    internal static class Effect
    {
        public static void Print(string target, string call, params object[] args)
        {
            Console.WriteLine(target + "." + call + "(" + string.Join(", ", args) + ")");
        }
    }
}
