using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using LANNOLIX.Build;
using LANNOLIX.PTCS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

/// <summary>
/// Sets up console redirection, file logging, device and usage readouts, scene reload and server
/// switching.
/// </summary>
public class DebugManager : ManagerSingleton<DebugManager> {
	[SerializeField] [FormerlySerializedAs("debugLayover")] DebugLayover debugLayoverPrefab;
	
	#region DebugCommands
	
	public override List<Type> Dependencies {
		get { return new List<Type> { typeof(ResolutionManager) }; }
	}
	
	protected override IEnumerator Initialize() {
		// Forwards console messages into UnityEngine.Debug.Log
		UnitySystemConsoleRedirector.Redirect();
#if DEVELOPMENT_BUILD || UNITY_EDITOR
		// Development builds carry the debug layover and its commands.
		Instantiate(debugLayoverPrefab, transform);
		RegisterRainierDebugCommands();
#endif
		yield break;
	}
	
	void RegisterRainierDebugCommands()
	{
		AttachSceneChangeLogListeners();
		RegisterFrameRateCommands();
		RegisterTimescaleCommands();
		AddSettingsDebugCommands();
		AddLegacyDeviceFarmEnvironmentSelectionButtons();
		AddModernEnvironmentSelectionCommands();
		AddPerformanceTrackingCommands();
		AddForcedExceptionCommands();
		AddSceneUtilsCommands();
		
		ManagerSingleton<ResolutionManager>.instance.AddDebugCommands(MonoSingleton<DebugLayover>.instance);
	}
	
	private static void AttachSceneChangeLogListeners()
	{
		SceneManager.activeSceneChanged += LogActiveSceneChange;
		SceneManager.sceneLoaded += LogSceneLoad;
		SceneManager.sceneUnloaded += LogSceneUnLoad;
	}

	private static void LogSceneUnLoad(Scene unloadedScene)
	{
		
	}

	private static void LogSceneLoad(Scene loadedScene, LoadSceneMode loadMode)
	{
		
	}

	private static void LogActiveSceneChange(Scene oldActiveScene, Scene newActiveScene)
	{
		if (!oldActiveScene.name.IsNullOrEmpty())
		{
			
		}
	}
	
	private static void AddSceneUtilsCommands()
	{
		AddCommand("SceneUtils/{0}", "ReloadScene", () => instance.ReloadScene());
	}
	
	private static void AddSettingsDebugCommands()
	{
		AddCommand("Settings/{0}", "PrintResolution", () => UnityEngine.Debug.Log(instance.PrintResolution()));
	}
	
	private void AddPerformanceTrackingCommands() {
		AddCommand("Performance/{0}", "PrintSpecs", () => UnityEngine.Debug.Log(PrintSpecs()));
		AddCommand("Performance/{0}", "PrintMetrics", () => UnityEngine.Debug.Log(PrintMetrics()));
	}

	/// <summary>
	/// Registers a command that runs the action and succeeds, with a button at its layover path.
	/// </summary>
	private static void AddCommand(string pathFormat, string name, Action action) {
		MonoSingleton<DebugLayover>.instance.RegisterCommandDefinition(new DelegatedDebugCommand(pathFormat, name, () => {
			action();
			return DebugCommandDefinition.ResultCode.SUCCESS;
		}), true);
	}

	private static void AddForcedExceptionCommands() {
	}

	/// <summary>
	/// Reads the stored "TestFps" value and applies it at once, 60 if unset.
	/// </summary>
	private static void RegisterFrameRateCommands() {
		Application.targetFrameRate = PlayerPrefs.GetInt("TestFps", 60);
	}

	private static void RegisterTimescaleCommands()
	{
		// Reads the stored "TimeScale" value and applies it at once, 1 if unset.
		Time.timeScale = PlayerPrefs.GetFloat("TimeScale", 1f);
	}
	
	/// <summary>
	/// One command per environment the version info knows, e.g. "SwitchEnv_LOCAL".
	/// </summary>
	private void AddModernEnvironmentSelectionCommands()
	{
		foreach (ServerEnv serverEnv in GameVersionInfo.instance.serverEnvs) {
			AddCommand("Environment/{0}", "SwitchEnv_" + serverEnv.envName, () => SwitchServerEnvironment(serverEnv));
		}
	}
	
	private static void AddLegacyDeviceFarmEnvironmentSelectionButtons() {
	}

	private string PrintResolution() {
		return $"Resolution Height: {Screen.height}\nResolution Width: {Screen.width}\nFullscreen mode: {Screen.fullScreenMode}";
	}
	
	#endregion

	/// <summary>
	/// Avatar cameras and lighting are set before the fade, and the same scene reloads at the
	/// fade's midpoint.
	/// </summary>
	public void ReloadScene() {
		ManagerSingleton<AvatarManager>.instance.PauseAvatarCameras();
		ManagerSingleton<AvatarManager>.instance.ParentAvatars();
		// Load the lighting assets for avatars
		ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.BattleIntro);
		ManagerSingleton<AvatarManager>.instance.LoadLighting(false, AvatarLighting.BattleIntro);

		ManagerSingleton<AvatarManager>.instance.SetAvatarViewMode(AvatarCameraViewMode.FullBody);
		ManagerSingleton<AvatarManager>.instance.ResumeAvatarCameras(false);
		ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(TransitionType.FadeInOut,
			() => {
				SceneManager.LoadScene(SceneManager.GetActiveScene().name);
			}, 0.1f, 0.1f);
	}

	string logFilePath = "";

	string metrics = "Loading metrics...";

	private Dictionary<string, string> regions = new Dictionary<string, string>() {
		{ "UsEast1", "us-east-1" },
		{ "UsWest2", "us-west-2" },
		{ "EuWest1", "eu-west-1" },
		{ "EuCentral1", "eu-central-1" },
		{ "ApNortheast1", "ap-northeast-1" },
		{ "ApSoutheast2", "ap-southeast-2" }
	};

	public void HandleLog(string logString, string stackTrace, LogType type) {
		// The file name is fixed at the first message, for example "Game2024.01.31_12.00.00.log",
		// so one run writes to one file.
		if (string.IsNullOrEmpty(logFilePath)) {
			var name = "";
			name = "Game";
			
			logFilePath = Application.persistentDataPath + String.Format("/{0}{1:yyyy.MM.dd_HH.mm.ss}.log", name,
				DateTime.Now);
		}

		var timestampedLog = "{" + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + "}\n" + logString;

		AddToLog(timestampedLog, stackTrace, type);
	}

	private object logFileLock = new object();

	/// <summary>
	/// Only exceptions and errors keep their stack trace. Assert messages reach the file as an
	/// empty line.
	/// </summary>
	private void AddToLog(string logstr, string stackTrace, LogType type) {
		string str = null;
		if (type == LogType.Exception)
			str = "<color=red>Exception: </color>" + logstr + "\n" + stackTrace;
		else if (type == LogType.Error)
			str = "<color=red>ERROR: </color>" + logstr + "\n" + stackTrace;
		else if (type == LogType.Warning)
			str = "<color=yellow>WARNING: </color>" + logstr;
		else if (type == LogType.Log)
			str = "<color=white>LOG: </color>" + logstr;

		// The lock keeps messages that arrive on several threads from interleaving in the file.
		lock (logFileLock) {
			File.AppendAllText(logFilePath, str + "\n\n");
		}
	}
	
	private string PrintSpecs() {
		var specs = new StringBuilder();
		specs.AppendLine("-Device Specs-");
		specs.AppendLine("Device Model: " + SystemInfo.deviceModel);
		specs.AppendLine("Operating System: " + SystemInfo.operatingSystem);
		specs.AppendLine("CPU Name: " + SystemInfo.processorType);
		specs.AppendLine("CPU Frequency: " + SystemInfo.processorFrequency + "MHz");
		specs.AppendLine("CPU Core Count: " + SystemInfo.processorCount);
		specs.AppendLine("GPU Name: " + SystemInfo.graphicsDeviceName);
		// Whole gigabytes by integer division, so 8000 MB shows as 7GB.
		specs.AppendLine("Total RAM: " + (SystemInfo.systemMemorySize / 1024) + "GB");

		return specs.ToString();
	}

	private string PrintMetrics() {
		// The flag keeps repeated calls from starting more than one sampling loop; until the first
		// sample, the placeholder text is returned.
		if (!printing) {
			printing = true;
			StartCoroutine(TestMetrics());
		}

		return metrics;
	}

	/// <summary>
	/// Gets the application's CPU and memory usage at a fixed time interval.
	/// </summary>
	private IEnumerator TestMetrics() {
		var p = Process.GetCurrentProcess();
		var cpuCount = Convert.ToDouble(Environment.ProcessorCount);
		var memoryMeasurement = "MB";
		var met = new StringBuilder();
		var waitOne = new WaitForSeconds(1);
		while (MonoSingleton<DebugLayover>.instance.DebugLayoverCanvas.enabled) {
			if (lastTime == default(DateTime)) {
				lastTime = DateTime.Now;
				lastTotalProcessorTime = p.TotalProcessorTime;
			}
			else {
				curTime = DateTime.Now;
				curTotalProcessorTime = p.TotalProcessorTime;

				met.AppendLine("-Application Usage-");

				// CPU time used divided by wall time and core count. Example: 500 ms of CPU over
				// 1000 ms on 4 cores gives 12.5%.
				var cpuUsage = (curTotalProcessorTime.TotalMilliseconds - lastTotalProcessorTime.TotalMilliseconds)
				               / curTime.Subtract(lastTime).TotalMilliseconds / cpuCount;
				met.AppendLine($"CPU Usage: {cpuUsage * 100:0.0}%");


				var mem = p.WorkingSet64 / 1024d / 1024d;

				// Switches to GB above 1024 MB, for example 1536 MB shows as 1.50GB.
				if (mem > 1024) {
					mem /= 1024;
					memoryMeasurement = "GB";
				}
				else {
					memoryMeasurement = "MB";
				}

				met.AppendLine("Memory Usage: " + mem.ToString("F") + memoryMeasurement);

				metrics = met.ToString();
				lastTime = curTime;
				lastTotalProcessorTime = curTotalProcessorTime;
			}

			yield return waitOne;

			MonoSingleton<DebugLayover>.instance.EasyDebug.RefreshItems<DebugMessage>();
			met.Clear();
		}

		printing = false;
	}

	DateTime lastTime;
	TimeSpan lastTotalProcessorTime;
	DateTime curTime;
	TimeSpan curTotalProcessorTime;
	private bool printing;

	#region Deregistration

	/// <summary>
	/// Deletes the stored login token before switching, so the restarted app does not reuse a
	/// session from the old environment.
	/// </summary>
	internal static void SwitchServerEnvironment(ServerEnv newServerEnv)
	{
		if (ManagerSingleton<LoginManager>.instance)
			PTCSUtils.DeleteToken(ManagerSingleton<LoginManager>.instance.loginWebView.clientData);
		GameVersionInfo.instance.SetActiveEnv(newServerEnv);
		ManagerSingleton<GameManager>.instance.RestartProject();
	}

	#endregion
}
