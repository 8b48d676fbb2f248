// Stand-in for the phone's UI (System.Windows): Visibility, UIElement, Controls.Panel and the panel's
// Threading.Dispatcher, a thread of its own running the actions posted to it in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Panel : UIElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public Dispatcher()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Name = "dispatcher";
            thread.Start();
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }
    }
}
