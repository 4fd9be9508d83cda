/*
 * A MonoBehaviour that places many of the attributes above on public, private, protected, static,
 * const and non-serialized fields, on delegate fields and on methods. Its only behaviour is two
 * log calls: ButtonMethod writes a fixed line and OnHookedBoolPropChanged logs the current
 * m_hookedBoolProp. Attributes that name another member take the name through nameof, so the
 * strings follow renames.
 */
using UnityEngine;
using System;
using Izinspector.Runtime.PropertyAttributes;
using Izinspector.Runtime.PropertyAttributes.Filters;

namespace Izinspector.Runtime
{
    public class ExampleBehaviour : MonoBehaviour
    {
        [Inspectable]
        public const string k_path = "https://example.nowhere";

        /// <summary>
        /// Unity serializes public fields like these three by default; the attributes only add
        /// metadata on top.
        /// </summary>
        [Header("Serialized Fields")]
        [RuntimeField]
        public bool m_runtimeOnlyBoolProp;
        [DesignTimeField]
        public bool m_designTimeOnlyBoolProp;
        public bool m_boolProp;

        /// <summary>
        /// Private fields need SerializeField for Unity to save them.
        /// </summary>
        [SerializeField] 
        private bool m_privateBoolProp;

        [SerializeField]
        [DebugField]
        protected bool m_protectedBoolProp;

        [SerializeField]
        [Lockable]
        private string m_lockableStringProp;

        [SerializeField]
        [Placeholder("Placeholder Text")]
        private string m_stringWithPlaceholderProp; 

        [SerializeField]
        [Lockable]
        [Placeholder("Placeholder Text")]
        private string m_lockableStringWithPlaceholderProp;

        [SerializeField]
        [EnumOptions(new[] { "Option A", "Option B", "Option C" })]
        private string m_enumStringProp;

        [SerializeField] 
        [EnumOptions("False", "True")]
        private bool m_enumBoolProp;

        [SerializeField]
        [Lockable]
        [EnumOptions("False", "True")]
        private bool m_lockableEnumBoolProp;

        [SerializeField] 
        [Hook(nameof(OnHookedBoolPropChanged))]
        private bool m_hookedBoolProp;

        [SerializeField]
        [ShowIf(nameof(m_hookedBoolProp), false)]
        private bool m_showIfBoolProp;

        [SerializeField]
        [ShowIf(nameof(m_hookedBoolProp), false)]
        [Lockable]
        [EnumOptions("False", "True")]
        private bool m_showIfLockableEnumBoolProp;

        [SerializeField]
        [EnumFromInstances]
        private GameObject m_objectReferenceAsEnum;

        [SerializeField]
        [Group("Group")]
        private Vector2 m_groupedVector2;

        /// <summary>
        /// Both fields hold 0 to 2: the first through three option strings, the second through
        /// IntPopup values {0, 1, 2}.
        /// </summary>
        [SerializeField]
        [Group("Group")]
        [EnumOptions(new[] { "0", "1", "2" }, "Fake Int Popup")]
        private int m_groupedEnumIntProp;

        [SerializeField]
        [Group("Group")]
        [IntPopup(0, 1, 2)]
        private int m_groupedEnumTrueIntProp;

        /// <summary>
        /// NonSerialized keeps this public field out of Unity serialization; the two fields below
        /// have no SerializeField, so Unity skips them too.
        /// </summary>
        [NonSerialized]
        public bool m_nonSerBoolProp;
        private bool m_nonSerPrivateBoolProp;
        protected bool m_nonSerProtectedBoolProp;

        [SerializeField]
        [Group("Group")]
        private int m_groupedInt;

        [SerializeField]
        [Range(0, 10)]
        [Group("Group")]
        private int m_groupedIntSlider;

        /// <summary>
        /// Unity does not serialize static fields; Inspectable(false) sets IsReadOnly false, while
        /// a bare Inspectable leaves it true.
        /// </summary>
        [Inspectable(false)]
        public static bool m_staticBoolField;

        [Inspectable]
        public static bool m_readonlyStaticBoolField;

        [Inspectable(false)]
        private static bool m_privateStaticBoolField;

        [Inspectable]
        private static bool m_privateReadonlyStaticBoolField;

        [DelegateInspector]
        public Action m_action;

        [DelegateInspector]
        public Action<bool, Vector2> m_actionWithArguments;

        [AnimationEvent]
        public void AnimationEventMethod() { }

        /// <summary>
        /// These two methods share one name, so a lookup by name alone finds two overloads: one
        /// taking a float, one an AnimationEvent.
        /// </summary>
        [AnimationEvent]
        public void AnimationEventMethodWithArgument(float value) { }

        [AnimationEvent]
        public void AnimationEventMethodWithArgument(AnimationEvent animationEvent) { }

        [Button("Button Method")]
        public void ButtonMethod()
        {
            Debug.Log("Button Method Invoked\n");
        }

        /// <summary>
        /// Named by the Hook attribute on m_hookedBoolProp; it only logs that field's value.
        /// </summary>
        void OnHookedBoolPropChanged()
        {
            Debug.Log($"New Value: {m_hookedBoolProp}\n");
        }
    }
}
