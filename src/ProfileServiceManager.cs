/*
 * Provides a profile manager with no startup work and a nested helper that wraps an async request.
 * The helper lets only one request run at a time and makes new requests wait out a minimum delay.
 * DoRequest, run as a coroutine, either starts the request on GameManager's coroutine runner and
 * waits for it, or records why it was blocked. GetResult then reads the outcome.
 */
using System.Collections;
using System;
using UnityEngine;
using RainierClientSDK.source.Player;
using UnityEngine.Networking;
using System.Collections.Generic;
using SharedLogicUtils.DataTypes;
using RainierClientSDK;
using MatchLogic;
using System.Threading.Tasks;
using System.Diagnostics;

/// <summary>
/// Handles requests to the Profile backend for the local player's profile.
/// </summary>
public class ProfileServiceManager : ManagerSingleton<ProfileServiceManager>
{
	#region ProfileServiceManager Methods

	public override List<Type> Dependencies
	{
		get
		{
			return new List<Type>()
			{
				typeof(NetworkManager),
			};
		}
	}

	protected override IEnumerator Initialize()
	{
		yield break;
	}

	#endregion

	public class TimeGatedRequest
	{
		private static readonly RainierLogType loggingType = RainierLogType.CONFIG;
		private readonly static WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

		/// <summary>
		/// Non-null while a request is in flight; Request clears it when the task completes, which
		/// ends DoRequest's wait loop.
		/// </summary>
		private Coroutine requestHandle;
		private readonly Func<Task<bool>> asyncRequest;
		private ResultCode resultCode;
		private readonly float requestDelay;
		/// <summary>
		/// Created on the first request and restarted on each accepted one, so the delay counts
		/// from the start of the last accepted request.
		/// </summary>
		private Stopwatch requestStopwatch;

		private TimeGatedRequest()
		{
		}

		public TimeGatedRequest( Func<Task<bool>> clientSDKAsyncRequest, float requestDelaySeconds = 0f )
		{
			asyncRequest = clientSDKAsyncRequest;
			requestDelay = requestDelaySeconds;
		}

		private void LogFatal( string message )
		{
			RainierDebug.LogError( message, loggingType );
		}

		/// <summary>
		/// Reading the result resets it to REQUEST_IDLE, or to REQUEST_BLOCKED_ALREADY_REQUESTING
		/// while a request runs, so each outcome is reported once.
		/// </summary>
		public ResultCode GetResult()
		{
			var result = resultCode;
			resultCode = requestHandle == null ? ResultCode.REQUEST_IDLE : ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING;
			return result;
		}

		public IEnumerator DoRequest()
		{
			if ( !GameManager.instance )
			{
				throw new InvalidOperationException( "Cannot use TimeGatedRequest if GameManager.instance is null." );
			}

			if ( requestHandle == null )
			{
				// E.g. with a 5 second delay, a call 3 seconds after the last accepted start is
				// blocked by the time gate, while a call after more than 5 seconds goes through.
				if ( requestStopwatch == null || requestStopwatch.Elapsed.TotalSeconds > requestDelay )
				{
					if ( requestStopwatch == null )
					{
						requestStopwatch = Stopwatch.StartNew();
					}
					else
					{
						requestStopwatch.Restart();
					}

					requestHandle = GameManager.instance.StartCoroutine( Request() );

					while ( requestHandle != null )
					{
						yield return wfeof;
					}
				}
				else
				{
					this.LogFatal( "Too soon to submit another profile request!" );
					resultCode = ResultCode.REQUEST_BLOCKED_TIME_GATE;
					yield return wfeof;
				}
			}
			else
			{
				this.LogFatal( "Did not submit new profile request, currently already waiting for response!" );
				resultCode = ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING;
				yield return wfeof;
			}
		}

		private IEnumerator Request()
		{
			Task<bool> task = asyncRequest();

			while ( !task.IsCompleted )
			{
				yield return wfeof;
			}

			// The handle is cleared before the result code is set.
			requestHandle = null;

			resultCode = task.Result ? ResultCode.REQUEST_SUCCESS : ResultCode.REQUEST_FAILED;
		}

		public enum ResultCode
		{
			REQUEST_IDLE,

			REQUEST_BLOCKED_TIME_GATE,
			REQUEST_BLOCKED_ALREADY_REQUESTING,

			REQUEST_FAILED,
			REQUEST_SUCCESS
		}
	}
}
