// Stand-in for Unity's Animator (UnityEngine): parameters stored by name or hash; nothing animates.
// GetBoneTransform finds the child transform named after the bone (e.g. "Hips", "mixamorig:Hips") or null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LastBone = 55
    }

    public sealed class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;
        public bool applyRootMotion, keepAnimatorStateOnDisable, logWarnings = true, fireEvents = true;
        [NonSerialized] Dictionary<int, float> m_floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> m_ints = new Dictionary<int, int>();
        [NonSerialized] Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        /// <summary>
        /// Always true here, unlike Unity, where it is true only when the Animator has a valid
        /// humanoid avatar.
        /// </summary>
        public bool isHuman => true;

        // Unity hashes the name with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (bone < 0 || bone >= HumanBodyBones.LastBone) throw new IndexOutOfRangeException("GetBoneTransform: invalid bone");
            string n = bone.ToString();
            return Search(transform, n);
        }
        static Transform Search(Transform t, string bone)
        {
            foreach (Transform c in t.m_children)
            {
                string cn = c.name;
                if (cn == bone || cn.EndsWith(":" + bone, StringComparison.Ordinal) || cn.EndsWith("_" + bone, StringComparison.Ordinal)) return c;
                Transform r = Search(c, bone);
                if (r != null) return r;
            }
            return null;
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_bools.TryGetValue(id, out bool v) && v;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_bools[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_floats[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_ints.TryGetValue(id, out int v) ? v : 0;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_ints[id] = value;
        /// <summary>
        /// A trigger stays set until ResetTrigger, since no transition consumes it as one does in
        /// Unity.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);
        /// <summary>
        /// Empty here, so stepping time changes no state or bone; in Unity, Update evaluates the
        /// controller by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void Rebind() { }
    }
}
