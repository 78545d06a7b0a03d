/*
 * Base types for buffs. BuffBase<T> holds one instance per concrete buff class. BuffBase turns a
 * subclass's name, color, icon and stack and debuff flags into a BuffDef that it registers through
 * R2API.
 */
using R2API;
using RoR2;
using System;
using UnityEngine;

namespace QuanoBex.Items.Buffs
{
    public abstract class BuffBase<T> : BuffBase where T : BuffBase<T>
    {
        public static T instance { get; private set; }

        public BuffBase()
        {
            // Constructing a second object of the same T throws, so each concrete buff type must
            // be created exactly once; the first construction sets instance.
            if (instance != null) throw new InvalidOperationException("Singleton class \"" + typeof(T).Name + "\" inheriting BuffBase was instantiated twice");
            instance = this as T;
        }
    }

    public abstract class BuffBase
    {
        public BuffDef BuffDef;

        public abstract string BuffName { get; }
        public abstract Color Color { get; }
        public abstract Sprite BuffIcon { get; }

        public abstract void Init();
        public abstract void Hooks();

        public virtual bool CanStack { get; set; }
        public virtual bool IsDebuff { get; set; }
        /// <summary>
        /// Reads the abstract and virtual properties when called, so a subclass must have them
        /// ready before calling this.
        /// </summary>
        public void CreateBuff()
        {
            BuffDef = ScriptableObject.CreateInstance<BuffDef>();
            BuffDef.name = BuffName;
            BuffDef.buffColor = Color;
            BuffDef.canStack = CanStack;
            BuffDef.isDebuff = IsDebuff;
            BuffDef.iconSprite = BuffIcon;
            ContentAddition.AddBuffDef(BuffDef);
        }
    }
}
