/*
 * Runs an in-game debug console. It copies Unity log messages into a capped, color-tagged text
 * buffer shown in a TextMeshPro label, and it turns typed lines into debug commands.
 * AssignRegistries hands over the command runner and registries and registers the built-in
 * commands nested here, while Initialize_Custom subscribes to Unity's log event. Typed input goes
 * from Update or SubmitConsoleInput into OnConsoleInputFieldSubmit, then into RunCommandFromCLI,
 * which echoes the line, has the runner parse and run it, and logs the result at a severity chosen
 * by GetLogTypeForResult. The nested commands write their output through AddUnityLogToConsole on
 * the same screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;
using TMPro;
using UnityEngine.UI;

public class DebugConsoleScreen : DebugLayoverScreen, IDebugCommandUser
{
	public DebugCommandRunner CommandRunner { get; private set; }
	public DebugCommandRegistry CommandRegistry { get; private set; }
	public DebugVariableRegistry VariableRegistry { get; private set; }

	public override string HeaderTitle => "Console";

	private StringBuilder consoleString = new StringBuilder();
	public Canvas consoleCanvas;
	public TextMeshProUGUI consoleTMP;
	public ScrollRect consoleScrollRect;
	public int maxCharacters = 8000;

	[SerializeField]
	private TMP_InputField consoleInput;

	/// <summary>
	/// Position in CommandRunner.CommandHistory recalled by the arrow keys; -1 means nothing is
	/// recalled, and both submit and Escape reset it there.
	/// </summary>
	private int historyIndex = -1; // bash style, go up and back in history
	
	private void Update()
	{
		if (consoleInput.isFocused)
		{
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				// Up stops at the last history index, so with three entries historyIndex goes -1,
				// 0, 1, 2 and further presses do nothing.
				if (historyIndex + 1 >= CommandRunner.CommandHistory.Count)
				{
					return;
				}
				
				++historyIndex;
				SetConsoleInputField(CommandRunner.CommandHistory[historyIndex]);

			}else if (Input.GetKeyUp(KeyCode.DownArrow))
			{
				// Down stops at index 0 and cannot return to -1, so only Escape or a submit clears
				// the recall state.
				if (historyIndex - 1 < 0)
				{
					return;
				}
				
				--historyIndex;
				SetConsoleInputField(CommandRunner.CommandHistory[historyIndex]);
			}
		}

		// Return is read even when the field is unfocused; empty text is then dropped by
		// OnConsoleInputFieldSubmit.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			OnConsoleInputFieldSubmit(consoleInput.text);
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			historyIndex = -1;
			SetConsoleInputField("");
		}
	}

	private void SetConsoleInputField(string newInputContent)
	{
		// Setting text without notify keeps the field's change listeners from firing on recalled
		// history, and the caret moves to the end so typing continues after the recalled command.
		consoleInput.SetTextWithoutNotify(newInputContent);
		consoleInput.caretPosition = newInputContent.Length;
	}
	
	

	/// <summary>
	/// Must run before any command is typed, because RunCommandFromCLI bails out while
	/// CommandRunner is null; it also reads parentLayover.EasyDebug, so the parent layover must
	/// already be set.
	/// </summary>
	public void AssignRegistries(DebugCommandRunner commandRunner,DebugCommandRegistry commandRegistry, DebugVariableRegistry variableRegistry)
	{
		CommandRunner = commandRunner;
		CommandRegistry = commandRegistry;
		commandRegistry.RegisterCommand(new ListCommandsCommand(this, commandRegistry));

		VariableRegistry = variableRegistry;
		commandRegistry.RegisterCommand(new ListVariablesCommand(this, variableRegistry));
		commandRegistry.RegisterCommand(new SetVariableCommand(variableRegistry));
		commandRegistry.RegisterCommand(new RunLegacyCommand());

		commandRegistry.RegisterCommand(new DelegatedDebugCommand("", "Clear", ClearConsole));
		commandRegistry.RegisterCommand(new PrintHierarchyCommand(this.parentLayover.EasyDebug, this));
		
		// The static helper gets its registry before its static entries are registered, and SetVar
		// does nothing until then.
		SetVariableQuickCommand.AssignDependencies(variableRegistry);
		parentLayover.RegisterAllStaticEntriesForClass(typeof(SetVariableQuickCommand));
		
		
	}

	protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup)
	{
		consoleString.EnsureCapacity(maxCharacters);
		
		// Unsubscribing first keeps a repeated initialization from attaching HandleLog twice,
		// which would print every message twice.
		Application.logMessageReceived -= HandleLog;
		Application.logMessageReceived += HandleLog;
		
		consoleScrollRect.scrollSensitivity = 30;
	}
	
	/// <summary>
	/// Pushes the buffer to the label only when the canvas exists and is enabled; text appended
	/// while hidden appears on the next refresh or append.
	/// </summary>
	public void RefreshConsole()
	{
		if (consoleCanvas == null)
		{
			return;
		}

		if (consoleCanvas.enabled)
		{
			consoleTMP.SetText(consoleString);
		}
	}

	void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Messages from Unity's log event get a local timestamp in braces on its own line above
		// the text, while output sent straight to AddUnityLogToConsole skips it.
		string newInput = '{' + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + "}\n" + logString;
		// these few lines are used to add a timestamp to debug logs.
		// you may comment them out to remove the timestamp, as it can only be helpful when trying to keep track of when things happen.
		
		AddUnityLogToConsole(newInput, stackTrace, type);
	}
	
	private DebugCommandDefinition.ResultCode ClearConsole()
	{
		// Empties the whole buffer, including lines already shown, then redraws the label if it is
		// visible.
		consoleString.Clear();
		RefreshConsole();
		return DebugCommandDefinition.ResultCode.SUCCESS;
	}

	/// <summary>
	/// Appends one entry with a colored severity prefix; only errors, exceptions and asserts carry
	/// the stack trace, on the line after the message.
	/// </summary>
	void AddUnityLogToConsole(string logstr, string stackTrace = "", LogType type = LogType.Log)
	{
		string richLogStr = null;
		
		switch (type)
		{
			case LogType.Error:
			case LogType.Exception:
			case LogType.Assert:
				richLogStr = "<color=red>ERROR: </color>" + logstr + '\n' + stackTrace; 
				break;
			case LogType.Warning:
				richLogStr = "<color=yellow>WARNING: </color>" + logstr;
				break;
			case LogType.Log:
				richLogStr = "<color=white>LOG: </color>" + logstr;
				break;
		}

		consoleString.AppendLine(richLogStr);
		
		// Trims the oldest text once the cap is passed: with maxCharacters 8000 and length 8050,
		// the first 50 characters go, then the rest of that cut line up to its newline, so the
		// text no longer starts partway through a line or a color tag.
		if (consoleString.Length > maxCharacters)
		{
			consoleString.Remove(0, consoleString.Length - maxCharacters);
			consoleString.Remove(0, consoleString.IndexOf('\n'));
		}

		// This also guards the label against null, which RefreshConsole does not.
		if (consoleCanvas != null && consoleTMP != null && consoleCanvas.enabled)
		{
			consoleTMP.SetText(consoleString);
		}
	}

	public void SubmitConsoleInput()
	{
		OnConsoleInputFieldSubmit(consoleInput.text);
	}
	
	public void OnConsoleInputFieldSubmit(string inputString)
	{
		// Empty input returns without clearing the field or the history position.
		if (inputString.IsNullOrEmpty())
		{
			return;
		}
		
		RunCommandFromCLI(inputString);

		// After a run, the recall position resets, the field empties without notifying listeners,
		// and Select returns focus for the next command.
		historyIndex = -1;
		consoleInput.SetTextWithoutNotify(string.Empty);
		consoleInput.Select();
	}

	public void RunCommandFromCLI(string inputString)
	{
		if (CommandRunner == null)
		{
			// This goes out at the default LogType.Log, so it shows the white LOG prefix even
			// though its text says ERROR.
			AddUnityLogToConsole("ERROR: No commandRunner provided to DebugConsoleScreen before attempting to run a command.");
			return;
		}
    
		// The echo comes first, so any output the command writes appears between this line and the
		// result line.
		AddUnityLogToConsole($"Running: {inputString}");
		DebugCommandDefinition.ResultCode result = CommandRunner.ParseAndRunCommandFromCommandLine(inputString);
    
		// log the result
		LogType logType = GetLogTypeForResult(result);
		AddUnityLogToConsole($"Command completed with result: {result}", "",logType);
	}

	/// <summary>
	/// Tests ResultCode as flags in priority order: exactly SUCCESS, then the exception flag, then
	/// not-found or invalid-context, and anything else becomes a warning. A code holding both
	/// FAILURE_EXCEPTION and FAILURE_COMMAND_NOT_FOUND maps to Exception, which prints red with an
	/// empty stack trace.
	/// </summary>
	private LogType GetLogTypeForResult(DebugCommandDefinition.ResultCode result)
	{
		if (result == DebugCommandDefinition.ResultCode.SUCCESS)
		{
			return LogType.Log;
		}

		if (result.HasFlag(DebugCommandDefinition.ResultCode.FAILURE_EXCEPTION))
		{
			return LogType.Exception;
		}
		
		if (result.HasFlag(DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND)
		    || result.HasFlag(DebugCommandDefinition.ResultCode.FAILURE_INVALID_CONTEXT))
		{
			return LogType.Error;
		}
		
		// remainder of failures are invalid args
		return LogType.Warning;
	}

	/// <summary>
	/// Runs a registered command by name through the same runner, without echoing it or logging its
	/// result to the console.
	/// </summary>
	public DebugCommandDefinition.ResultCode RunCommand(string commandName, IEnumerable<CommandArgument> arguments)
	{
		return CommandRunner.RunCommandByName(commandName, arguments);
	}
	
	/// <summary>
	/// Prints each registered command name on its own LOG line, followed by its parameter
	/// descriptions indented four spaces.
	/// </summary>
	private class ListCommandsCommand : DebugCommandDefinition
	{
		private static readonly ParamDefinition ShowParamInfoToggle = new ParamDefinition("ShowParamInfo", ParamDefinition.Constraints.ForToggle(false));

		
		private DebugConsoleScreen consoleWriter;
		private DebugCommandRegistry commandRegistry;
		protected override string LayoverPathFormat => "";

		public ListCommandsCommand(DebugConsoleScreen consoleWriter, DebugCommandRegistry commandRegistry) : base("ListCommands")
		{
			this.consoleWriter = consoleWriter;
			this.commandRegistry = commandRegistry;
		}

		public override IEnumerable<ParamDefinition> Parameters
		{
			get
			{
				yield return ShowParamInfoToggle;
			}
		}
		
		protected override ResultCode RunCommand()
		{
			// A null from GetOptBool means parameters are listed.
			bool isShowParams = GetOptBool(ShowParamInfoToggle) ?? true;
			
			foreach (var cmd in commandRegistry.AllRegisteredCommands)
			{
				consoleWriter.AddUnityLogToConsole(cmd.Name, "", LogType.Log);
				if (isShowParams)
				{
					foreach (var param in cmd.Parameters)
					{
						consoleWriter.AddUnityLogToConsole("    " +  param.GetDescription, "", LogType.Log);	
					}
				}
			}
			
			return ResultCode.SUCCESS;
		}
	}

	/// <summary>
	/// Prints one LOG line per registered variable in the form "DataTypeName AccessName : Value".
	/// </summary>
	private class ListVariablesCommand : DebugCommandDefinition
	{
		private readonly DebugConsoleScreen console;
		private readonly DebugVariableRegistry vars;
		protected override string LayoverPathFormat => "";

		public ListVariablesCommand(DebugConsoleScreen consoleWriter, DebugVariableRegistry reg) : base("ListVars")
		{
			console = consoleWriter;
			vars = reg;
		}

		public override IEnumerable<ParamDefinition> Parameters
		{
			get { yield break; }
		}

		protected override ResultCode RunCommand()
		{
			foreach (var settableVariable in vars.AllVariables)
			{
				console.AddUnityLogToConsole(settableVariable.DataType.Name + " " + settableVariable.AccessName + " : " + settableVariable.Value, "", LogType.Log);
			}
			
			return ResultCode.SUCCESS;
		}
	}

	/// <summary>
	/// Holds its registry in a static field, so the last call to AssignDependencies wins and SetVar
	/// does nothing before one. Unlike Set, it does not check that the variable exists.
	/// </summary>
	public static class SetVariableQuickCommand
	{
		private static DebugVariableRegistry variableRegistry;
		
		public static void AssignDependencies(DebugVariableRegistry varRegistry)
		{
			variableRegistry = varRegistry;
		}
		
		[DebugCmdAtr(null)]
		public static void SetVar(string name, string value)
		{
			if (variableRegistry == null)
			{
				return;
			}
			
			variableRegistry.SetVariable(name, value);
		}
		
	}

	public class SetVariableCommand : DebugCommandDefinition
	{
		public static readonly string CommandName = "Set";
		private DebugVariableRegistry variableRegistry;
		
		private static readonly ParamDefinition NameParam = new ParamDefinition("Name", ParamDefinition.Constraints.ForString());
		private static readonly ParamDefinition ValParam = new ParamDefinition("Val", ParamDefinition.Constraints.ForString());

		public SetVariableCommand(DebugVariableRegistry varReg) : base(CommandName)
		{
			variableRegistry = varReg;
		}

		public override IEnumerable<ParamDefinition> Parameters
		{
			get
			{
				yield return NameParam;
				yield return ValParam;
			}
		}

		protected override ResultCode RunCommand()
		{
			string varName = GetStr(NameParam);

			// An unknown name sets nothing and fails with FAILURE_INVALID_CONTEXT, which the
			// console logs as an Error.
			if (!variableRegistry.HasVariableNamed(varName))
			{
				return ResultCode.FAILURE_INVALID_CONTEXT;
			}
			
			variableRegistry.SetVariable(varName, GetStr(ValParam));
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Builds arguments bound to this command's two parameters, so a caller can pass them with
		/// CommandName to RunCommand; the sequence is only built when enumerated.
		/// </summary>
		public static IEnumerable<CommandArgument> CreateExternalSetArguments(string name, string valueString)
		{
			yield return NameParam.ToArg(name);
			yield return ValParam.ToArg(valueString);
		}
	}

	public class RunLegacyCommand : DebugCommandDefinition
	{
		public static readonly string CommandName = "RunLegacyCommand";
		public static ParamDefinition CommandPathParam = new ParamDefinition("FullPath", ParamDefinition.Constraints.ForString());

		
		public RunLegacyCommand() : base(CommandName) { }

		public override IEnumerable<ParamDefinition> Parameters
		{
			get
			{
				yield return CommandPathParam;
			}
		}

		protected override ResultCode RunCommand()
		{
			// Goes through the DebugLayover singleton rather than this screen's parent layover,
			// and returns that call's result code unchanged.
			return MonoSingleton<DebugLayover>.instance.RunLegacyCommandAtPath(GetStr(CommandPathParam));
		}
	}
	
	public class PrintHierarchyCommand : DebugCommandDefinition
	{
		public static readonly string CommandName = "PrintHierarchy";
		public static ParamDefinition PrintCommandsParam = new ParamDefinition("PrintCommands", ParamDefinition.Constraints.ForToggle(false));

		private EasyDebugScreen ezDebug;
		private DebugConsoleScreen console;
		
		public PrintHierarchyCommand(EasyDebugScreen easyDebugScreen, DebugConsoleScreen consoleWriter) : base(CommandName)
		{
			ezDebug = easyDebugScreen;
			console = consoleWriter;
		}

		public override IEnumerable<ParamDefinition> Parameters
		{
			get
			{
				yield return PrintCommandsParam;
			}
		}

		protected override ResultCode RunCommand()
		{
			// Checks both references through their bool conversion, the same test IsContextValid
			// uses.
			if (!console || !ezDebug)
			{
				return ResultCode.FAILURE_INVALID_CONTEXT;
			}

			// A null from GetOptBool means commands are printed too.
			bool printCommands = GetOptBool(PrintCommandsParam) ?? true;

			StringBuilder strBuilder = new StringBuilder();
			foreach (var dirTuple in ezDebug.AllDirectories_DepthFirst())
			{
				// Each directory comes with its depth, so depth 2 gives 8 spaces before the
				// directory name and 10 before its entries.
				int indent = dirTuple.Item2 * 4;
				strBuilder.Append(' ', indent).AppendLine(dirTuple.Item1.DisplayName);
				
				if (printCommands)
				{
					foreach (var contentSetupObj in dirTuple.Item1.ContentSetupList)
					{
						strBuilder.Append(' ', indent + 2).AppendLine(contentSetupObj.GetDescription());	
					}
				}
			}
			
			// The whole tree goes out as one entry, so only its first line carries the LOG prefix.
			console.AddUnityLogToConsole(strBuilder.ToString());
			
			return ResultCode.SUCCESS;
		}

		public override bool IsContextValid => ezDebug && console;
	}
}
