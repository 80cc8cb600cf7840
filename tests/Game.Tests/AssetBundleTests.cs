/*
 * Tests the bundle-backed image loaders, the match bundle preloader and two bundle tools by
 * stepping engine frames. Each bundle is a folder under the test output's Resources directory
 * holding a JSON file that gives one texture's width and height. Bundle and the streaming test
 * record their folders, and Dispose deletes them after the base cleanup. The constructor adds an
 * AssetBundleManager object before each test, and tests reach it through
 * AssetBundleManager.instance. Loads are started by StartLoad, by StartPreload or by activating a
 * tool's object, and frames then run until a callback, a flag or a texture shows the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Bundle-backed graphics and the match preload, over the bundle manager (a bundle is a Resources folder).
    public class AssetBundleTests : EngineTest
    {
        /// <summary>
        /// Every folder made for a test, deleted recursively in Dispose.
        /// </summary>
        private readonly List<string> bundles = new List<string>();

        // A bundle holding one texture asset of the bundle's own name.
        private string Bundle(int width = 64, int height = 32, string name = null)
        {
            // A GUID in "N" form (32 hex digits, no dashes) keeps generated names apart, while a
            // given name is used as is, as with card + "_t" for a thumbnail.
            name ??= "test-bundle-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", name);
            Directory.CreateDirectory(folder);
            // The asset file takes the bundle's name, so the texture is named after the bundle.
            // Bundle(128, 16) writes {"width":128,"height":16}, and the doubled braces are literal
            // ones.
            File.WriteAllText(Path.Combine(folder, name + ".json"), $"{{\"width\":{width},\"height\":{height}}}");
            bundles.Add(folder);
            return name;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Recursive deletion removes the asset files along with each folder.
            foreach (string folder in bundles) Directory.Delete(folder, true);
        }

        public AssetBundleTests()
        {
            // Each test gets its own manager object.
            new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
        }

        // Also when the loader is unloaded while its load is in flight (a reused cell) before the newer request.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ImageLoaderShowsTheBundlesTextureAndReportsOnlyTheNewestRequest(bool unloadedMidway)
        {
            // The second bundle's 128 by 16 size differs from the default 64 by 32, so the
            // sprite's rect shows which bundle is displayed.
            string first = Bundle(), second = Bundle(128, 16);
            var loader = new GameObject("Thumbnail").AddComponent<ImageAssetBundleLoader>();
            loader.image = loader.gameObject.AddComponent<Image>();
            Engine.Step();
            var reported = new List<string>();
            // As an iterator, this local function adds its entry only when its first MoveNext
            // runs.
            IEnumerator Loaded(string bundle) { reported.Add("ok " + bundle); yield break; }

            loader.StartLoad(first, Loaded, b => reported.Add("fail " + b));
            if (unloadedMidway)
                loader.UnloadBundle();
            loader.StartLoad(second, Loaded, b => reported.Add("fail " + b));
            // The extra five frames give a late callback for the first request time to show up, so
            // the equality check proves that only the newest request is reported.
            Engine.RunUntil(() => reported.Count > 0, 30);
            Engine.RunFrames(5);

            Assert.Equal(new[] { "ok " + second }, reported);
            Assert.Equal(second, loader.image.sprite.texture.name);
            Assert.Equal(new Rect(0, 0, 128, 16), loader.image.sprite.rect);
            // The superseded bundle is not left loaded.
            Assert.False(AssetBundleManager.instance.IsAssetBundleLoaded(first));
        }

        // The aspect-ratio loader shows the bundle's texture and fits the image to its width to height ratio.
        [Fact]
        public void AspectRatioLoaderShowsTheTextureAndFitsItsRatio()
        {
            string bundle = Bundle(64, 32);
            var loader = new GameObject("Banner").AddComponent<RawImageAspectRatioLoader>();
            // SceneBuilding.Set fills a non-public field by name.
            SceneBuilding.Set(loader, "cardImage", loader.gameObject.AddComponent<RawImage>());
            var fitter = loader.gameObject.AddComponent<AspectRatioFitter>();
            SceneBuilding.Set(loader, "aspectFitter", fitter);
            Engine.Step();
            bool loaded = false;
            IEnumerator Loaded(string b) { loaded = true; yield break; }

            loader.StartLoad(bundle, Loaded);
            Assert.True(Engine.RunUntil(() => loaded, 30));
            // A 64 by 32 texture gives a width to height ratio of 64 / 32 = 2.
            Assert.Equal(2f, fitter.aspectRatio);
        }

        [Fact]
        public void MissingOrEmptyBundleNamesReportFailure()
        {
            var loader = new GameObject("Thumbnail").AddComponent<ImageAssetBundleLoader>();
            loader.image = loader.gameObject.AddComponent<Image>();
            Engine.Step();
            var failed = new List<string>();

            loader.StartLoad("", null, b => failed.Add("empty"));
            // An empty name fails at once, before any frame runs.
            Assert.Equal(new[] { "empty" }, failed);
            // The method group adds the name the failure callback receives.
            loader.StartLoad("no-such-bundle", null, failed.Add);
            Engine.RunUntil(() => failed.Count > 1, 30);

            Assert.Equal(new[] { "empty", "no-such-bundle" }, failed);
            Assert.Null(loader.image.sprite);
        }

        [Fact]
        public void MatchPreloadLoadsListedAndExtraBundlesAndUnloadsThem()
        {
            string listed = Bundle(), extra = Bundle();
            var preloader = new GameObject("Preloader").AddComponent<BundlePreloader>();
            // The listed bundles live in a private field, so they are set by reflection.
            typeof(BundlePreloader).GetField("preloadBundleList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(preloader, new List<string> { listed });

            preloader.StartPreload(new List<string> { extra }, "match", 10);
            Engine.RunFrames(3);
            Assert.True(AssetBundleManager.instance.IsAssetBundleLoaded(listed));
            Assert.True(AssetBundleManager.instance.IsAssetBundleLoaded(extra));

            // Unloading is checked without stepping a frame, so it takes effect at once.
            preloader.UnloadAll();
            Assert.False(AssetBundleManager.instance.IsAssetBundleLoaded(listed));
            Assert.False(AssetBundleManager.instance.IsAssetBundleLoaded(extra));
        }

        // The card graphic preview tool loads its card bundle on start. With the card's thumbnail bundle already in
        // memory the card front shows its own copy of the default material with the thumbnail; the full material (from the bundle's
        // manifest) leaves it there when it can't be applied.
        [Fact]
        public void CardGraphicPreviewLoadsItsCardBundleAndShowsTheThumbnail()
        {
            string card = Bundle(), thumb = Bundle(16, 16, card + "_t");
            var manager = AssetBundleManager.instance;
            // keepAlive loads the thumbnail bundle ahead of time, so it is already in memory when
            // the preview starts.
            manager.StartCoroutine(manager.LoadAssetBundle(new AssetBundleManager.LoadParams { bundleName = thumb, keepAlive = true }));
            Assert.True(Engine.RunUntil(() => manager.IsAssetBundleLoaded(thumb), 10));
            var go = new GameObject("CardPreview");
            // The object stays inactive while its fields are filled, so the tool starts only once
            // it is wired up, at SetActive(true).
            go.SetActive(false);
            var loader = go.AddComponent<CardBasicGraphicLoader>();
            loader.cardFrontMesh = go.AddComponent<MeshRenderer>();
            var defaultMaterial = new Material(Shader.Find("Standard"));
            var loadingMaterial = new Material(Shader.Find("Standard"));
            typeof(CardBasicGraphicLoader).GetField("defaultMaterial", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, defaultMaterial);
            typeof(CardBasicGraphicLoader).GetField("loadingMaterial", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, loadingMaterial);
            var tool = go.AddComponent<CardGraphicLoadTest>();
            typeof(CardGraphicLoadTest).GetField("bundleName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tool, card);
            typeof(CardGraphicLoadTest).GetField("loader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tool, loader);
            go.SetActive(true);

            Assert.True(Engine.RunUntil(() => manager.IsAssetBundleLoaded(card), 30));
            Engine.RunFrames(5);
            // The front shows its own copy, and the shared default material keeps no texture, as
            // the last assertion checks.
            Assert.NotSame(defaultMaterial, loader.cardFrontMesh.sharedMaterial);
            Assert.Equal(thumb, loader.cardFrontMesh.sharedMaterial.GetTexture("_MainTex").name);
            Assert.Null(defaultMaterial.GetTexture("_MainTex"));
        }
        // The streaming-bundle test tool loads its "meowth" bundle on start and shows the bundle's "image" texture.
        [Fact]
        public void StreamingBundleToolShowsTheBundlesImage()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "meowth");
            // The fixed name must not already exist, so that Dispose deletes only a folder this
            // test made.
            Assert.False(Directory.Exists(folder));
            Directory.CreateDirectory(folder);
            bundles.Add(folder);
            File.WriteAllText(Path.Combine(folder, "image.json"), "{\"width\":32,\"height\":16}");
            var go = new GameObject("StreamingBundleTest");
            go.SetActive(false);
            var tool = go.AddComponent<LoadStreamingBundleTest>();
            var image = new GameObject("Image").AddComponent<RawImage>();
            typeof(LoadStreamingBundleTest).GetField("testImage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tool, image);
            go.SetActive(true);

            Assert.True(Engine.RunUntil(() => image.texture != null, 30));
            // The tuple compares the texture's name and its size in a single assertion.
            Assert.Equal(("image", 32, 16), (image.texture.name, image.texture.width, image.texture.height));
            Assert.True(AssetBundleManager.instance.IsAssetBundleLoaded("meowth"));
        }
    }
}
