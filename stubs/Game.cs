// Plain stand-ins for Unity and the game, with the vanilla items that Jotunn clones.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// A plain class here; Unity's Sprite derives from UnityEngine.Object.
    /// </summary>
    public class Sprite
    {
        public string name;
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }
}

public static class ObjectDB
{
    public static readonly Dictionary<string, ItemDrop> Items = new Dictionary<string, ItemDrop>();
}

public class ItemDrop
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public struct DamageTypes
            {
                public float m_pierce, m_poison;
            }

            public string m_name, m_description;
            public DamageTypes m_damages;
            public int m_maxStackSize;
            public Sprite[] m_icons;

            // Unity's copy of a prefab.
            public SharedData Clone()
            {
                SharedData copy = (SharedData)MemberwiseClone();
                copy.m_icons = (Sprite[])m_icons?.Clone();
                return copy;
            }
        }
    }
}
