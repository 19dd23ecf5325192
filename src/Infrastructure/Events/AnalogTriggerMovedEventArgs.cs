/*
 * Immutable event payload that carries a channel and three trigger values: the level and its
 * minimum and maximum bounds. All four are fixed by the constructor and exposed only through
 * read-only properties. The constructor stores the values as given, without checking that the
 * level lies between the bounds or that the minimum is below the maximum.
 */
using System;

namespace Infrastructure.Events
{
    public class AnalogTriggerMovedEventArgs
    {
        private readonly Channel channel;
        private readonly Int32 triggerMinLevel;
        private readonly Int32 triggerMaxLevel;
        private readonly Int32 triggerLevel;

        public AnalogTriggerMovedEventArgs(Channel channel, Int32 triggerMinLevel, Int32 triggerMaxLevel, Int32 triggerLevel)
        {
            this.channel = channel;
            this.triggerMinLevel = triggerMinLevel;
            this.triggerMaxLevel = triggerMaxLevel;
            this.triggerLevel = triggerLevel;
        }

        public Int32 TriggerLevel
        {
            get
            {
                return triggerLevel;
            }
        }

        public Int32 TriggerMaxLevel
        {
            get
            {
                return triggerMaxLevel;
            }
        }

        public Int32 TriggerMinLevel
        {
            get
            {
                return triggerMinLevel;
            }
        }

        public Channel Channel
        {
            get
            {
                return channel;
            }
        }
    }
}
