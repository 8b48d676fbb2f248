/*
 * Tests for CheckIfLGDevice.StartChecking, which takes a Panel and a callback and answers through
 * the callback. Check prepares the Camera custom properties, starts the check, and waits for the
 * answer. It then queues a marker on the panel's dispatcher so that work queued before the answer
 * has run. Only then do the tests read Camera.Last and the panel's children.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using LGAppCommonLibrary;
using Microsoft.Phone;
using Xunit;

namespace Taldemex.Tests
{
    // CheckIfLGDevice and the stand-in camera keep static state: these tests run one at a time.
    [Collection("LG device check")]
    public class DeviceCheckTests
    {
        /// <summary>
        /// The key under which Check places a value in Camera.CustomProperties when a test wants
        /// the property present.
        /// </summary>
        private static readonly Guid OemProperty = new Guid("{E9B45C5F-236F-4553-BDD1-D675857B608A}");
        /// <summary>
        /// The limit for both waits in Check; running out fails the assertion instead of hanging
        /// the test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Returns how many times the callback ran, so a test can require exactly one answer.
        /// </summary>
        private static int Check(bool propertyPresent, out Panel panel, out bool answer)
        {
            // Cleared first so that a property set by an earlier test does not carry over.
            Camera.CustomProperties.Clear();
            if (propertyPresent)
            {
                Camera.CustomProperties[OemProperty] = 1;
            }
            panel = new Panel();
            int calls = 0;
            bool result = false;
            ManualResetEventSlim answered = new ManualResetEventSlim();
            // The count uses Interlocked because the callback may run on another thread than this
            // one.
            CheckIfLGDevice.StartChecking(panel, r => { result = r; Interlocked.Increment(ref calls); answered.Set(); });
            Assert.True(answered.Wait(Wait), "no answer");
            // the clean-up is queued on the dispatcher before the answer: run a marker after it
            ManualResetEventSlim cleaned = new ManualResetEventSlim();
            panel.Dispatcher.BeginInvoke(() => cleaned.Set());
            Assert.True(cleaned.Wait(Wait), "dispatcher idle");
            // Read only after the dispatcher marker, once the callback has certainly finished.
            answer = result;
            return calls;
        }

        [Fact]
        public void AnswersTrueOnceDisposesCameraAndEmptiesPanel()
        {
            Panel panel;
            bool answer;
            Assert.Equal(1, Check(false, out panel, out answer));
            Assert.True(answer);
            Assert.True(Camera.Last.Disposed);
            Assert.Empty(panel.Children);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QueriesTheOemPropertyOnBothBranches(bool present)
        {
            Panel panel;
            bool answer;
            Check(present, out panel, out answer);
            // PropertyFound must match whether the property was set, and the answer is true in
            // both cases.
            Assert.Equal(present, Camera.Last.PropertyFound);
            Assert.True(answer);
        }
    }
}
