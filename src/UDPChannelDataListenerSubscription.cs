/*
 * Pairs a handler method with a subscriber that is held only through a weak reference, so a
 * subscription never keeps its subscriber alive. Two subscriptions are equal when they hold the
 * same subscriber object and the same MethodInfo instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net.Sockets;
using Torrimex.Obdatra.NSData;
using Torrimex.Obdatra.Common;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using Torrimex.Toolkit.NetworkTools;
using System.Collections;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    internal sealed class UDPChannelDataListenerSubscription
    {
        private WeakReference _Subscription;
        private MethodInfo _MethodInfo;

        internal UDPChannelDataListenerSubscription(MethodInfo methodInfo, Object subscriber)
        {
            _Subscription = new WeakReference(subscriber);
            _MethodInfo = methodInfo;
        }

        internal MethodInfo Method
        {
            get
            {
                return _MethodInfo;
            }
        }

        internal Object Subscriber
        {
            get
            {
                try
                {
                    // Target becomes null once the subscriber has been collected, and callers get
                    // that null.
                    return _Subscription.Target;
                }
                catch
                {
                    return null;
                }
            }
        }

        public override bool Equals(object obj)
        {
            UDPChannelDataListenerSubscription other = obj as UDPChannelDataListenerSubscription;
            if (other == null)
            {
                return false;
            }

            // Both comparisons are by reference, not by value. Two subscriptions whose subscribers
            // have both been collected compare equal when their methods match, because both sides
            // read null.
            return (other.Subscriber == this.Subscriber && (object)other.Method == (object)this.Method);
        }

        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
