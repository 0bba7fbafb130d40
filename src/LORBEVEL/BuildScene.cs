/*
 * Serializable entry naming a scene by GUID with an enable flag.
 */
using UnityEngine;

namespace LORBEVEL
{
    [System.Serializable]
    class BuildScene
    {
        public string Guid;
        public bool Enabled;

        // ------------------------------------------------------------------------

        internal BuildScene(string guid)
        {
            Guid = guid;
            // Scenes are included by default when created.
            Enabled = true;
        }
    }
}
