// Does the host's part with the stand-ins in stubs/ and prints what the plugin made of it.
using System;
using CheddarHuntress;
using RoR2;
using UnityEngine;

/// <summary>
/// Main runs the same setup as the tests and prints the skins, renderer infos and mesh replacements
/// found on the Huntress body.
/// </summary>
public static class Program
{
    // A HuntressBody whose model has one default skin and the given number of renderers.
    public static GameObject HuntressBody(int rendererCount)
    {
        GameObject body = new GameObject("HuntressBody");
        GameObject model = new GameObject("mdlHuntress");
        model.transform.SetParent(body.transform);
        // BodyCatalog.SetBodyPrefabs reaches the ModelSkinController through modelTransform, so a
        // body without this locator gets an empty skin row.
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "skinHuntressDefault";
        defaultSkin.nameToken = "HUNTRESS_SKIN_DEFAULT_NAME";
        // SetBodyPrefabs stores this same array as the body's row in BodyCatalog.skins, and the
        // tests check that the two stay one array.
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
        // Renderers are children of the model, so GetComponentsInChildren on the model lists them
        // in creation order; the tests show that 11 lets the skin be built, while 10 logs a
        // Renderer Infos failure and adds no skin.
        for (int i = 0; i < rendererCount; i++)
        {
            GameObject child = new GameObject($"renderer {i}");
            child.transform.SetParent(model.transform);
            child.AddComponent<Renderer>();
        }
        return body;
    }

    /// <summary>
    /// The order matters: the catalog is filled before the plugin is added, Language is made and
    /// loaded after the plugin exists, and MakeAvailable runs last, firing every callback queued
    /// with CallWhenAvailable.
    /// </summary>
    public static Language Start(params GameObject[] bodyPrefabs)
    {
        BodyCatalog.SetBodyPrefabs(bodyPrefabs);
        new GameObject("BepInEx_Manager").AddComponent<CheddarHuntressPlugin>();
        Language language = new Language();
        language.LoadStrings();
        BodyCatalog.availability.MakeAvailable();
        return language;
    }

    public static void Main()
    {
        Language language = Start(HuntressBody(11));
        // The lookup goes from name to prefab, then to its position in the prefab array, then to
        // that position's row of skins.
        SkinDef[] skins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyCatalog.FindBodyPrefab("HuntressBody"))];
        foreach (SkinDef skin in skins)
        {
            Console.WriteLine($"skin {skin.name}: {skin.nameToken} reads \"{language.GetLocalizedStringByToken(skin.nameToken)}\"");
        }
        // The default skin comes first, so the skin added for Huntress is taken as the last entry.
        SkinDef newSkin = skins[skins.Length - 1];
        // Main registers no unlockables in ContentManager, so unlockableDef may be null here and
        // print as none.
        Console.WriteLine($"{newSkin.name} icon: {newSkin.icon.name}, base skin: {newSkin.baseSkins[0].name}, unlockable: {newSkin.unlockableDef?.name ?? "none"}");
        foreach (CharacterModel.RendererInfo info in newSkin.rendererInfos)
        {
            Console.WriteLine($"renderer info: {info.renderer.name}, material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
        }
        foreach (SkinDef.MeshReplacement replacement in newSkin.meshReplacements)
        {
            Console.WriteLine($"mesh replacement: {replacement.mesh.name} on {replacement.renderer.name}");
        }
    }
}
