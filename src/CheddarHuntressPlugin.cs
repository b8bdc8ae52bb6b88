/*
 * Loads an asset bundle embedded in the plugin assembly, gives one of its materials the game's
 * HGStandard shader, and adds a "Cheddar" skin built from that bundle to the HuntressBody prefab.
 * Start must run first: it sets Instance (which the loggers read through InstanceLogger) and fills
 * assetBundle, which every later loading step depends on. The skin is only built once the body
 * catalog is available, and a hook on Language.LoadStrings supplies the display text for the
 * skin's name token. Each skin field is set inside its own try block, so a failure is logged with
 * the field's label.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2;
using RoR2.ContentManagement;
using RoR2.CharacterSpeech;
using RoR2.Skills;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace CheddarHuntress
{
    [BepInPlugin("com.DalvoTo.CheddarHuntress", "CheddarHuntress", "1.0.0")]
    public class CheddarHuntressPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Filled once in Start; read by the shader replacement and by the skin builder for the
        /// material, icon and mesh.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Collects each bundle material whose shader was swapped in
        /// LoadMaterialsWithReplacedShader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        internal static CheddarHuntressPlugin Instance { get; private set; }

        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        void Start()
        {
            Instance = this;

            // The resource name is the assembly's default namespace followed by the bundle file
            // name, so renaming either changes the lookup.
            using (Stream assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CheddarHuntress.dalvotocheddarhuntress"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // Defers skin creation until the body catalog can resolve "HuntressBody" and hand out
            // its skin arrays.
            RoR2.BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Hooks Language.LoadStrings with LanguageLoadStrings so the skin's name token gets
            // its text whenever a language is loaded.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

            ReplaceShaders();
        }

        static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
            new string[] { "Assets/Resources/CheddarMat.mat" }); // Don't forget to add the file extension (.mat) in the path
        }


        static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the shader is
            // ready before the loop assigns it.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            // For example, a call with two paths loads both materials, gives both the same shader
            // and adds both to materialsWithRoRShader.
            for (int i = 0; i < materialPaths.Length; i++)
            {
                string path = materialPaths[i];

                Material material = assetBundle.LoadAsset<Material>(path);
                material.shader = shader;

                materialsWithRoRShader.Add(material);
            }
        }

        static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original loader runs first, and the token is set only after it has finished.
            orig(self);
            self.SetStringByToken("DALVOTO_SKIN_JANEDEF_NAME", "Cheddar");
        }
        /// <summary>
        /// Hook body that skips the original SkinDef.Awake by never calling orig.
        /// </summary>
        static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }
        static void BodyCatalogInit()
        {
            // Awake is non-public, so it is found by reflection with the NonPublic and Instance
            // flags.
            MethodInfo skinDefAwake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // CreateInstance runs Awake, so the hook is in place before AddHuntressBodyJaneDefSkin
            // creates the SkinDef, while its fields are still empty; it is removed right after.
            HookEndpointManager.Add(skinDefAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
            AddHuntressBodyJaneDefSkin();
            HookEndpointManager.Remove(skinDefAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        /// <summary>
        /// The message carries the label of the skin field whose assignment failed, and the inner
        /// exception carries the cause.
        /// </summary>
        private sealed class FieldException : Exception
        {
            public FieldException(String message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Each failed lookup on the body, its ModelLocator or its ModelSkinController logs a
        /// warning and returns without changing anything. Exceptions thrown while the fields are
        /// filled stop the method before the skin is added.
        /// </summary>
        static void AddHuntressBodyJaneDefSkin()
        {
            string characterBodyGameObjectName = "HuntressBody";
            string skinName = "JaneDef";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(characterBodyGameObjectName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{characterBodyGameObjectName}\" doesn't exist");
                    return;
                }
                ModelLocator component = bodyPrefab.GetComponent<ModelLocator>();
                if (!component)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyGameObjectName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                GameObject model = component.modelTransform.gameObject;
                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyGameObjectName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // The true argument includes inactive children, which fixes the order that the
                // renderer indices used below depend on.
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                try
                {
                    skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\CheddarHuntress\\Icons\\JaneDefIcon.png"); }

                catch (Exception e) { throw new FieldException("Icon", e); }
                skin.name = skinName;
                skin.nameToken = "DALVOTO_SKIN_JANEDEF_NAME";
                skin.rootObject = model;
                try
                { skin.baseSkins = new SkinDef[]{
                    skinController.skins[0]
                    }; } catch (Exception e) { throw new FieldException("Base Skins", e); }


                try
                {
                    // FirstOrDefault leaves unlockableDef null when no unlockable has the cached
                    // name "Cheddar".
                    skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(unlDef => unlDef.cachedName == "Cheddar");
                }
                catch (Exception e) { throw new FieldException("Unlockable Name", e); }


                try
                {

                    skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

                }
                catch (Exception e) { throw new FieldException("Game Object Activations", e); }


                try
                {
                    skin.rendererInfos = new List<CharacterModel.RendererInfo>
                    {

                      new CharacterModel.RendererInfo{
                            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/CheddarMat.mat"), // material to assign to the model
                            defaultShadowCastingMode = ShadowCastingMode.On, // should this renderer cast a shadow
                             ignoreOverlays = false, // determines whether default overlays such as poison, etc should be applied to this renderer                     
                             renderer = renderers[10] //what render to target, find int targeted render from output
                         },

                            }.ToArray();
                }
                catch (Exception e) { throw new FieldException("Renderer Infos", e); }    

                try
                {
                    skin.meshReplacements = new List<SkinDef.MeshReplacement>
                    {

                      new SkinDef.MeshReplacement{
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\CheddarHuntress\\Meshes\\JaneMesh.mesh"), //what mesh to replace
                    renderer = renderers[10] //what render to target, find int targeted render from output (same as before)
                         },

                            }.ToArray();
                }
                catch (Exception e) { throw new FieldException("Mesh Replacements", e); }


                try
                {
                    skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                }
                catch (Exception e) { throw new FieldException("Minion Skin Replacements", e); }

                try
                {
                    skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                }
                catch (Exception e) { throw new FieldException("Projectile Ghost Replacements", e); }


                // Array.Resize makes a new, longer array; for example, three skins become four and
                // the new skin goes to index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // The catalog still points at the old array, so it is given the resized one so
                // that it includes the new skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }

            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyGameObjectName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyGameObjectName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Runs the action and wraps any exception in a FieldException labelled with the message; a
        /// null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception innerEx)
            {
                throw new FieldException(message, innerEx);
            }
        }
    }
}
