using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartupTests : EngineTest
    {
        // Job 1: the splash object loads the target scene, drops "Preload", fades its image out and removes itself.
        [Fact]
        public void EndPreloadLoadsTheTargetSceneUnloadsPreloadAndFadesOut()
        {
            SceneManager.LoadScene("Preload");
            Engine.Step();
            var go = new GameObject("Preload");
            var image = new GameObject("Transition").AddComponent<RawImage>();
            image.transform.SetParent(go.transform);
            var endPreload = go.AddComponent<EndPreload>();
            endPreload.sceneName = "MainMenu_3";
            endPreload.transitionImage = image;

            float alpha = 1f;
            Assert.True(Engine.RunUntil(() => { alpha = image.color.a; return !endPreload; }, 300));

            Assert.True(SceneManager.GetSceneByName("MainMenu_3").isLoaded);
            Assert.False(SceneManager.GetSceneByName("Preload").IsValid());
            Assert.Equal(0f, alpha);
        }
    }
}
