// Stand-in for the game: only what the plug-in calls and what a host needs to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    /// <summary>
    /// No members are declared here; the game's BodyIndex names -1 as None, the value FindBodyIndex
    /// gives for a body it can't find.
    /// </summary>
    public enum BodyIndex
    {
    }

    public class ResourceAvailability
    {
        bool available;
        event Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
                return;
            }
            onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);

        // Host: each body's skins come from its model's ModelSkinController.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = newBodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform.gameObject
                .GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        // The game prepares a skin from its arrays as soon as it is made, so a half-filled skin
        // fails here.
        void Awake()
        {
            _ = baseSkins.Length + rendererInfos.Length + meshReplacements.Length;
        }

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }

    public class Language
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // Starts the strings afresh, so a token set before the load is lost.
        public void LoadStrings() => strings.Clear();

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        // Host: the text of a token, or the token itself where it has none.
        public string GetStringByToken(string token) => strings.GetValueOrDefault(token, token);
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
