// Engine stand-in: UnityEngine.Experimental.U2D.Animation SpriteResolver, SpriteLibrary and SpriteLibraryAsset
// (Unity's 2D Animation sprite swapping), the members the game calls. A library asset maps category and label to a
// sprite; a resolver picks one category and label from the SpriteLibrary on its object or a parent, and puts that
// sprite on its object's SpriteRenderer at once when asked (ResolveSpriteToSpriteRenderer) and otherwise in its
// LateUpdate after a change, as the package does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Experimental.U2D.Animation
{
    public class SpriteLibraryAsset : ScriptableObject
    {
        [Serializable]
        private sealed class Entry
        {
            public string m_Name = string.Empty;
            public Sprite m_Sprite;
        }

        [Serializable]
        private sealed class Category
        {
            public string m_Name = string.Empty;
            public List<Entry> m_CategoryList = new List<Entry>();
        }

        [SerializeField] private List<Category> m_Labels = new List<Category>();

        /// <summary>The labels of a category, in order; empty for an unknown category.</summary>
        public IEnumerable<string> GetCategoryLabelNames(string category)
        {
            var c = m_Labels.FirstOrDefault(x => x.m_Name == category);
            return c == null ? new string[0] : c.m_CategoryList.Select(e => e.m_Name).ToArray();
        }

        public Sprite GetSprite(string category, string label)
        {
            var c = m_Labels.FirstOrDefault(x => x.m_Name == category);
            var e = c?.m_CategoryList.FirstOrDefault(x => x.m_Name == label);
            return e?.m_Sprite;
        }
    }

    public class SpriteLibrary : MonoBehaviour
    {
        [SerializeField] private SpriteLibraryAsset m_SpriteLibraryAsset;

        public SpriteLibraryAsset spriteLibraryAsset
        {
            get { return m_SpriteLibraryAsset; }
            set { m_SpriteLibraryAsset = value; }
        }

        public Sprite GetSprite(string category, string label)
        {
            return m_SpriteLibraryAsset != null ? m_SpriteLibraryAsset.GetSprite(category, label) : null;
        }
    }

    public class SpriteResolver : MonoBehaviour
    {
        [SerializeField] private string m_Category = string.Empty;
        [SerializeField] private string m_Label = string.Empty;

        [NonSerialized] private bool _dirty = true;

        /// <summary>The SpriteLibrary on this object or the nearest parent that has one.</summary>
        public SpriteLibrary spriteLibrary
        {
            get { return GetComponentInParent<SpriteLibrary>(true); }
        }

        public string GetCategory()
        {
            return m_Category;
        }

        public void SetCategoryAndLabel(string category, string label)
        {
            m_Category = category ?? string.Empty;
            m_Label = label ?? string.Empty;
            _dirty = true;
        }

        /// <summary>Puts the chosen sprite on this object's SpriteRenderer now; false when there is none to put.</summary>
        public bool ResolveSpriteToSpriteRenderer()
        {
            _dirty = false;
            var library = spriteLibrary;
            var renderer = GetComponent<SpriteRenderer>();
            if (library == null || renderer == null)
                return false;
            var sprite = library.GetSprite(m_Category, m_Label);
            if (sprite == null)
                return false;
            renderer.sprite = sprite;
            return true;
        }

        private void LateUpdate()
        {
            if (_dirty)
                ResolveSpriteToSpriteRenderer();
        }
    }
}
