// Engine stand-in: Unity's trigger messages (OnTriggerEnter/OnTriggerStay/OnTriggerExit). Once per fixed step
// (Engine.fixedStep), every pair of touching colliders, enabled and on active objects, where at least one is a
// trigger and at least one belongs to a Rigidbody (Unity sends no trigger messages between two colliders without
// one; the game never adds a Rigidbody in code, so its prefabs carry them and a host building those prefabs adds
// them too), is compared with the pairs of the step before: a new pair gets Enter, a lasting pair Stay, a pair that
// ended (apart, disabled, deactivated or destroyed) Exit. Each message goes to every script on each collider's
// object and, when the collider's Rigidbody sits on another object, on that object too, with the other collider as
// argument; as in Unity, scripts get them even when disabled. Colliders of one Rigidbody do not trigger each other.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Triggers
    {
        private struct Pair
        {
            public Collider A;
            public Collider B;
        }

        private sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair x, Pair y)
            {
                return ReferenceEquals(x.A, y.A) && ReferenceEquals(x.B, y.B);
            }

            public int GetHashCode(Pair p)
            {
                return p.A.GetInstanceID() * 397 ^ p.B.GetInstanceID();
            }
        }

        private static HashSet<Pair> _previous = new HashSet<Pair>(new PairComparer());

        internal static void Step()
        {
            var live = Collider.Live();
            var bodies = new Dictionary<Collider, Rigidbody>();
            foreach (var c in live)
                bodies[c] = c.attachedRigidbody;

            var current = new HashSet<Pair>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (!a.isTrigger && !b.isTrigger)
                        continue;
                    var ra = bodies[a];
                    var rb = bodies[b];
                    if (ra == null && rb == null)
                        continue;
                    if (ra != null && ReferenceEquals(ra, rb))
                        continue;
                    if (!Collider.Overlaps(a, b))
                        continue;
                    current.Add(a.GetInstanceID() < b.GetInstanceID() ? new Pair { A = a, B = b } : new Pair { A = b, B = a });
                }
            }

            var previous = _previous;
            _previous = current;

            foreach (var p in previous)
            {
                if (!current.Contains(p))
                    SendBoth(p, "OnTriggerExit");
            }
            foreach (var p in current)
                SendBoth(p, previous.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        private static void SendBoth(Pair p, string message)
        {
            Send(p.A, p.B, message);
            Send(p.B, p.A, message);
        }

        private static void Send(Collider self, Collider other, string message)
        {
            if (!Object.IsAlive(self) || self.gameObject == null)
                return;
            var own = self.gameObject;
            SendToObject(own, other, message);
            var body = self.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, own))
                SendToObject(body.gameObject, other, message);
        }

        private static void SendToObject(GameObject target, Collider other, string message)
        {
            if (!Object.IsAlive(target) || !target.activeInHierarchy)
                return;
            foreach (var c in target.ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && Object.IsAlive(mb))
                    Messages.Send(mb, message, other);
            }
        }
    }
}
