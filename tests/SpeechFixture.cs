using System;
using System.Net.Sockets;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.resource.common;
using Example;
using Gateway;
using Xunit;

namespace Taldemex.Tests
{
    /// <summary>
    /// The gateway stand-in on a loopback port the SDK can take (a short). The SDK's message system keeps its
    /// queue in a static field, so every test that creates a Manager is in this one collection.
    /// </summary>
    public class SpeechFixture : IDisposable
    {
        public const string AppKey = "test-app-key";
        public const int Timeout = 20000;
        public readonly GatewayServer Gateway;

        public SpeechFixture()
        {
            Random random = new Random();
            while (true)
            {
                try
                {
                    Gateway = new GatewayServer(random.Next(20000, 32000), Encoding.UTF8.GetBytes(AppKey));
                    Gateway.Start();
                    return;
                }
                catch (SocketException)
                {
                }
            }
        }

        private Manager lastManager;
        private AppListener lastListener;

        public Manager Connect(AppListener listener, TALDEMEXDefines.Codec codec, string appKey = AppKey, int port = 0)
        {
            lastListener = listener;
            return lastManager = ManagerFactory.createManager("127.0.0.1", (short)(port == 0 ? Gateway.Port : port), "tests",
                Encoding.UTF8.GetBytes(appKey), codec, null, listener);
        }

        /// <summary>
        /// Shuts the last Manager down and waits until it is (a Manager already down answers connectionFailed), so that
        /// no message of it is left in the message system the next one shares.
        /// </summary>
        public void CloseLast()
        {
            if (lastManager != null)
            {
                lastManager.shutdown();
                Wait(lastListener, "disconnected", "connectionFailed");
                lastManager = null;
            }
        }

        public static AppListener.Event Wait(AppListener listener, params string[] names)
        {
            AppListener.Event e = listener.WaitFor(Timeout, names);
            Assert.True(e != null, "no callback among " + string.Join(", ", names));
            return e;
        }

        public void Dispose()
        {
            Gateway.Stop();
        }
    }

    [CollectionDefinition("speech")]
    public class SpeechCollection : ICollectionFixture<SpeechFixture>
    {
    }
}
