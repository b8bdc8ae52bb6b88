/*
 * Starts the plugin through Program.Start on stub bodies, then checks the skin it appends, its
 * name token, its material's shader and what it logs when the body or renderers are missing.
 * Console output goes into log, so each test checks warnings by reading that text. BodyCatalog's
 * rows are rebuilt on every Start, while availability and ContentManager.unlockableDefs are reset
 * by hand.
 */
using System;
using System.IO;
using System.Reflection;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

// The stand-ins hold static state, so every test is in this one class and they run one at a time.
public class PluginTests
{
    readonly StringWriter log = new StringWriter();

    public PluginTests()
    {
        Console.SetOut(log);
        // The new instance is not yet available, so this test's plugin queues its callbacks again
        // and MakeAvailable runs only those.
        BodyCatalog.availability = new ResourceAvailability();
    }

    [Fact]
    public void StartGivesTheBundleMaterialTheGameShader()
    {
        Program.Start(Program.HuntressBody(11));

        // The body is the only prefab, so its row is 0; index 1 is the skin appended after the
        // default.
        Material material = BodyCatalog.skins[0][1].rendererInfos[0].defaultMaterial;
        Assert.Equal("Assets/Resources/CheddarMat.mat", material.name);
        Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", material.shader.name);
    }

    [Fact]
    public void SkinNameReadsCheddarAfterEveryLoadStrings()
    {
        Language language = Program.Start(Program.HuntressBody(11));
        // The stale value is set first so the assertion can show that LoadStrings both clears it
        // and gets the token set again.
        language.SetStringByToken("DALVOTO_SKIN_JANEDEF_NAME", "stale");
        language.LoadStrings();

        Assert.Equal("Cheddar", language.GetLocalizedStringByToken("DALVOTO_SKIN_JANEDEF_NAME"));
    }

    [Fact]
    public void SkinIsAppendedToHuntressBodyWithAwakeDetouredWhileItIsMade()
    {
        UnlockableDef cheddar = ScriptableObject.CreateInstance<UnlockableDef>();
        cheddar.cachedName = "Cheddar";
        ContentManager.unlockableDefs = new[] { cheddar };
        GameObject body = Program.HuntressBody(11);
        GameObject model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
        ModelSkinController skinController = model.GetComponent<ModelSkinController>();
        SkinDef defaultSkin = skinController.skins[0];
        int awakes = 0;
        MethodInfo awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
        Action<Action<SkinDef>, SkinDef> countAwake = (orig, self) => { awakes++; orig(self); };
        HookEndpointManager.Add(awake, countAwake);
        Program.Start(body);
        // The hook is still in place here, so this Awake counts; the assertion of 1 shows that the
        // SkinDef made during Start never reached countAwake.
        ScriptableObject.CreateInstance<SkinDef>();
        HookEndpointManager.Remove(awake, countAwake);
        ContentManager.unlockableDefs = Array.Empty<UnlockableDef>();

        Assert.Equal(1, awakes);
        // The plugin has to leave the controller and the catalog holding one array with the new
        // skin in it.
        Assert.Same(skinController.skins, BodyCatalog.skins[0]);
        Assert.Same(defaultSkin, skinController.skins[0]);
        SkinDef skin = skinController.skins[1];
        Assert.Equal(("JaneDef", "DALVOTO_SKIN_JANEDEF_NAME", @"Assets\SkinMods\CheddarHuntress\Icons\JaneDefIcon.png"), (skin.name, skin.nameToken, skin.icon.name));
        Assert.Same(model, skin.rootObject);
        Assert.Equal(new[] { defaultSkin }, skin.baseSkins);
        Assert.Same(cheddar, skin.unlockableDef);
        // The model has no renderer of its own, so index 10 is the eleventh child renderer.
        Renderer renderer10 = model.GetComponentsInChildren<Renderer>(true)[10];
        Assert.Same(renderer10, Assert.Single(skin.rendererInfos).renderer);
        Assert.Same(renderer10, Assert.Single(skin.meshReplacements).renderer);
        Assert.Equal(@"Assets\SkinMods\CheddarHuntress\Meshes\JaneMesh.mesh", skin.meshReplacements[0].mesh.name);
        // An empty log means no warning or error was written.
        Assert.Empty(log.ToString());
    }

    [Fact]
    public void MissingHuntressBodyIsWarned()
    {
        // With no body named HuntressBody, FindBodyPrefab returns null.
        Program.Start(new GameObject("CommandoBody"));

        Assert.Contains("[Warning:CheddarHuntress] Failed to add \"JaneDef\" skin because \"HuntressBody\" doesn't exist", log.ToString());
    }

    [Fact]
    public void TooFewRenderersNameTheFailingFieldAndAddNothing()
    {
        // Ten renderers stop short of index 10, so only the default skin stays in the row.
        Program.Start(Program.HuntressBody(10));

        Assert.Contains("[Warning:CheddarHuntress] Field causing issue: Renderer Infos", log.ToString());
        Assert.Contains("[Error:CheddarHuntress] System.IndexOutOfRangeException", log.ToString());
        Assert.Single(BodyCatalog.skins[0]);
    }
}
