// Replacement for the AltUnity Tester runtime: socket handler, object description, screenshot command and driver exceptions.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class AltClientSocketHandler
{
    readonly Stream stream;
    public string separatorSequence = "::altend";

    public AltClientSocketHandler(Stream stream = null)
    {
        this.stream = stream;
    }

    public string LastResponse { get; private set; }

    public void SendResponse(string response)
    {
        LastResponse = response;
        // With no stream the response is only kept in LastResponse, whereas AltUnity's handler
        // writes it to the connected client's socket.
        if (stream == null) return;
        byte[] bytes = Encoding.UTF8.GetBytes(response + separatorSequence);
        lock (stream)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}

[Serializable]
public class AltUnityObject
{
    public string name;
    public int id;
    public int x, y, z;
    public int mobileY;
    public string type;
    public bool enabled;
    public float worldX, worldY, worldZ;
    public int idCamera;
    public int transformId;
    public int parentId;
    public string components;

    public AltUnityObject(string name, int id = 0, int x = 0, int y = 0, int z = 0, int mobileY = 0, string type = "", bool enabled = true,
        float worldX = 0, float worldY = 0, float worldZ = 0, int idCamera = 0, int transformId = 0, int parentId = 0, string components = "")
    {
        this.name = name;
        this.id = id;
        this.x = x;
        this.y = y;
        this.z = z;
        this.mobileY = mobileY;
        this.type = type;
        this.enabled = enabled;
        this.worldX = worldX;
        this.worldY = worldY;
        this.worldZ = worldZ;
        this.idCamera = idCamera;
        this.transformId = transformId;
        this.parentId = parentId;
        this.components = components;
    }
}

public class AltUnityGetScreenshotCommand
{
    readonly Vector2 size;
    readonly AltClientSocketHandler handler;

    public AltUnityGetScreenshotCommand(Vector2 size, AltClientSocketHandler handler)
    {
        this.size = size;
        this.handler = handler;
    }

    public string Execute()
    {
        // Sends the requested width and height with empty image data, unlike AltUnity, which
        // captures the screen and sends its pixels.
        handler?.SendResponse(JsonConvert.SerializeObject(new { width = (int)size.x, height = (int)size.y, data = "" }));
        return "Ok";
    }
}

namespace Assets.AltUnityTester.AltUnityDriver
{
    public class ComponentNotFoundException : Exception
    {
        public ComponentNotFoundException(string message = null) : base(message) { }
    }

    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException(string message = null) : base(message) { }
    }
}
