/*
 * Base for commands that build a string reply in Execute. SendResponse puts that work on the
 * runner's response queue and maps known exception types to the runner's matching error strings.
 * It then sends whatever reply results back through the given socket handler.
 */
using UnityEngine.EventSystems;
using UnityEngine;

using System;
using System.Reflection;
using Newtonsoft.Json;


using UnityEngine.SceneManagement;

using UnityEngine.UI;
using Assets.AltUnityTester.AltUnityDriver;
using System.Runtime.InteropServices.ComTypes;

public abstract class AltUnityCommand
{

    public abstract string Execute();

    /** \cond PRIVATE */

    public void SendResponse(AltClientSocketHandler handler)
    {

        // Execute runs inside the scheduled action rather than directly, so when it runs depends
        // on the runner's response queue.
        AltUnityRunner._responseQueue.ScheduleResponse(() =>
        {
            string response = null;

            try
            {
                response = Execute();

            }
            catch (NullReferenceException e)
            {

                Debug.Log(e);
                response = AltUnityRunner._altUnityRunner.errorNullRefferenceMessage;

            }
            catch (ArgumentException e)
            {
                Debug.Log(e);
                response = AltUnityRunner._altUnityRunner.errorFailedToParseArguments;

            }
            catch (TargetParameterCountException)
            {
                response = AltUnityRunner._altUnityRunner.errorIncorrectNumberOfParameters;
            }
            catch (JsonException e)
            {
                Debug.Log(e);
                response = AltUnityRunner._altUnityRunner.errorCouldNotParseJsonString;
            }
            catch (ComponentNotFoundException e)
            {
                Debug.Log(e);
                response = AltUnityRunner._altUnityRunner.errorComponentNotFoundMessage;
            }
            catch (PropertyNotFoundException e)
            {
                Debug.Log(e);
                response = AltUnityRunner._altUnityRunner.errorPropertyNotFoundMessage;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                // An unmatched exception still produces a reply: the generic error text, then the
                // request separator, then the exception's text.
                response = AltUnityRunner._altUnityRunner.errorUnknownError + AltUnityRunner._altUnityRunner.requestSeparatorString + e;

            }
            finally
            {
                // This runs on every path, so the handler gets a reply whether Execute returned or
                // threw.
                handler.SendResponse(response);
            }

        });
    }
    /** \endcond */
}
