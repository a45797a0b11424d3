/*
 * Adds a Frieren skin to the game's MageBody character as a BepInEx plugin. Start loads an
 * embedded asset bundle, gives one of its materials the game's HGStandard shader, hooks
 * Language.LoadStrings to register the skin's display name, and waits for BodyCatalog before
 * building the skin. Building the skin fills a SkinDef from bundle assets, appends it to the
 * body's ModelSkinController.skins and writes the enlarged array back into BodyCatalog.skins. Each
 * field assignment goes through TryCatchThrow, so a failure is logged with that field's label. The
 * static assetBundle must be loaded before the shader swap and the skin build read it.
 */
using BepInEx;

using RoR2;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine.AddressableAssets;
using RoR2.ContentManagement;
using System.Security;
using UnityEngine.Rendering;

namespace FrierenMod
{
    //This attribute is required, and lists metadata for your plugin.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]

    public class FrierenModPlugin : BaseUnityPlugin
    {
        // The Plugin GUID should be a unique ID for this plugin,
        // which is human readable (as it is used in places like the config).
        public const string PluginGUID = "com." + PluginAuthor + "." + PluginName;
        public const string PluginAuthor = "Quabeza";
        public const string PluginName = "FrierenMod";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Keeps a reference to each material that LoadMaterialsWithReplacedShader gave the game
        /// shader.
        /// </summary>
        static readonly List<Material> materialsWithRoRShader = new List<Material>();
        /// <summary>
        /// Set once in Start and read by both LoadMaterialsWithReplacedShader and
        /// AddMageBodyFrierenSkinSkin.
        /// </summary>
        static AssetBundle assetBundle;
        internal static FrierenModPlugin Instance { get; private set; }
        /// <summary>
        /// This is null until Start assigns Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        private void Start()
        {
            Instance = this;
            // The using block disposes the resource stream once the bundle has been read from it.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FrierenMod.quabezafrierenmod"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }
            // The skin needs the MageBody prefab, so building it waits until the body catalog is
            // available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // The hook runs whenever language strings load, so the skin's name token is set each
            // time after the original loader.
            HookEndpointManager.Add(typeof(RoR2.Language).GetMethod("LoadStrings"), new Action<Action<RoR2.Language>, RoR2.Language>(LanguageLoadStrings));
            // This runs after the bundle load above because it reads assetBundle.
            ReplaceShaders();
        }

        static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/Frieren.mat");
        }

        static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the shader is
            // ready before the loop assigns it.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (var path in materialPaths)
            {
                // Each path must name a Material inside assetBundle.
                var material = assetBundle.LoadAsset<Material>(path);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }

        static void LanguageLoadStrings(Action<RoR2.Language> orig, RoR2.Language self)
        {
            // The original runs first, so the token is added on top of the strings it has just
            // loaded.
            orig(self);
            self.SetStringByToken("QUABEZA_SKIN_FRIERENSKIN_NAME", "Frieren");
        }

        /// <summary>
        /// This hook never calls orig, so SkinDef.Awake is skipped entirely while it is installed.
        /// </summary>
        static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }
        static void BodyCatalogInit()
        {
            // Awake is non-public, so it needs the NonPublic and Instance binding flags to be
            // found.
            MethodInfo method = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // While this hook is in place, CreateInstance<SkinDef> in the skin builder does not
            // run Awake.
            HookEndpointManager.Add(method, new Action<Action<SkinDef>, SkinDef>(Nothing));
            AddMageBodyFrierenSkinSkin();
            // The new delegate wraps the same static method, so it is equal to the one added above
            // and removes that hook.
            HookEndpointManager.Remove(method, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        static void AddMageBodyFrierenSkinSkin()
        {
            string targetBody = "MageBody";
            string skinToken = "FrierenSkin";
            try
            {
                SkinDef skin = null;
                ModelSkinController skinController = null;
                Renderer[] renderers = null;

                // Each early return below logs which piece is missing and leaves the body
                // unchanged.
                GameObject target = BodyCatalog.FindBodyPrefab(targetBody);
                if (!target)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinToken}\" skin because \"{targetBody}\" doesn't exist");
                    return;
                }
                ModelLocator modelLocator = target.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinToken}\" skin to \"{targetBody}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                GameObject modelBase = modelLocator.modelTransform.gameObject;
                skinController = modelBase ? modelBase.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinToken}\" skin to \"{targetBody}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // Passing true includes inactive renderers, and indices 6 and 7 below are
                // positions in this array, so they depend on the prefab's child order.
                renderers = modelBase.GetComponentsInChildren<Renderer>(true);

                skin = ScriptableObject.CreateInstance<SkinDef>();
                // Each wrapped assignment turns any exception into a FieldException carrying the
                // field label, which the catch below logs.
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FrierenMod\\Icons\\FrierenSkinIcon.png"));
                skin.name = skinToken;
                skin.nameToken = "QUABEZA_SKIN_FRIERENSKIN_NAME";
                skin.rootObject = modelBase;
                // The skin uses the controller's first skin as its base; an empty skins array
                // throws, and that failure is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    skinController.skins[0] // we copy mage body's skin default
                });
                // FirstOrDefault leaves unlockableDef null when no def has the cachedName
                // "Frieren", and that case does not throw.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((def) => def.cachedName == "Frieren"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                 {
                     new CharacterModel.RendererInfo
                     {
                         defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Frieren.mat"),
                         defaultShadowCastingMode = ShadowCastingMode.On,
                         ignoreOverlays = false,
                         renderer = renderers[7]
                     },
                 });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = null, // TOWER
                        renderer = renderers[6]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FrierenMod\\Meshes\\Frieren_mesh.mesh"), // MAGE
                        renderer = renderers[7]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Resize copies the skins into a new array one slot longer, and the new skin fills
                // the last slot; for example, 3 skins become 4 with Frieren at index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // Resize made a new array, so the catalog entry for this body must be replaced, or
                // the catalog would keep the old, shorter array.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(target)] = skinController.skins;
            }
            catch (FieldException e)
            {
                // Field failures log the label first, then the inner exception that caused them.
                InstanceLogger.LogWarning($"Failed to add \"{skinToken}\" skin to \"{targetBody}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Any other failure, such as an exception outside the wrapped assignments, is
                // logged whole.
                InstanceLogger.LogWarning($"Failed to add \"{skinToken}\" skin to \"{targetBody}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Wraps any exception from action in a FieldException labelled with message; a null action
        /// does nothing.
        /// </summary>
        static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }

        /// <summary>
        /// A separate type lets the skin builder's catch blocks tell labelled field failures apart
        /// from other exceptions.
        /// </summary>
        class FieldException : Exception
        {
            public FieldException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }
    }
}
