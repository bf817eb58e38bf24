// Stand-in for MvvmCross (MvvmCross.Plugin.Messenger): subscription handle. It holds the delivery action strongly
// while the messenger holds it weakly (MvvmCross's default weak subscription): the subscription lives as long as the
// token. Dispose unsubscribes.
using System;

namespace MvvmCross.Plugin.Messenger
{
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _dispose;
        private readonly object _keepAlive;

        internal MvxSubscriptionToken(Guid id, Action dispose, object keepAlive)
        {
            Id = id;
            _dispose = dispose;
            _keepAlive = keepAlive;
        }

        public Guid Id { get; }

        public void Dispose() => _dispose();
    }
}
