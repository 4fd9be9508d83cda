/*
 * Mirrors an Animator's float, int and bool parameters over the network. The input-authority
 * client writes its current values into a networked dictionary each tick, and every other client
 * copies them into its own Animator. One of the Initialize overloads must fill the dictionary
 * first, because nothing syncs while it is empty. Trigger parameters are never put in the
 * dictionary and reach remote Animators only through SetTriggerRPC.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

[System.Serializable]
[StructLayout(LayoutKind.Explicit, Size = 20)]
public struct AnimNetParam : INetworkStruct
{
   [FieldOffset(0)] public int Hash;
   [FieldOffset(4)] public int IntValue;
   [FieldOffset(8)] public float FloatValue;
   [FieldOffset(12)] public bool BoolValue;
   [FieldOffset(16)] public AnimatorControllerParameterType Type;

   public AnimNetParam(AnimatorControllerParameter param)
   {
      Hash=param.nameHash;
      IntValue = param.defaultInt;
      FloatValue = param.defaultFloat;
      BoolValue = param.defaultBool;
      Type = param.type;
   }

   /// <summary>
   /// Reads the value that matches Type from the Animator and returns the updated copy. Because
   /// this is a struct, the caller must store the result back in the dictionary for the change to
   /// last. Any other type leaves the values unchanged.
   /// </summary>
   public AnimNetParam Set(Animator animator)
   {
      switch (Type)
      {
         case AnimatorControllerParameterType.Float:
            FloatValue = animator.GetFloat(Hash);
        break;
         case AnimatorControllerParameterType.Int:
            IntValue = animator.GetInteger(Hash);
            break;
         case AnimatorControllerParameterType.Bool:
            BoolValue = animator.GetBool(Hash);
            break;
      }

      return this;
   }

   /// <summary>
   /// Writes the stored value of the matching type onto the Animator, and any other type does
   /// nothing.
   /// </summary>
   public void Get(Animator animator)
   {
      switch (Type)
      {
         case AnimatorControllerParameterType.Float:
            animator.SetFloat(Hash,FloatValue);
            break;
         case AnimatorControllerParameterType.Int:
            animator.SetInteger(Hash,IntValue);
            break;
         case AnimatorControllerParameterType.Bool:
            animator.SetBool(Hash,BoolValue);
            break;
      }
   }
}


public class NetworkAnimatorSync : NetworkBehaviour
{
   [SerializeField] private Animator animator;

   /// <summary>
   /// Keyed by the parameter's position in animator.parameters, not by its hash, and holds at most
   /// 50 entries. For example, parameters Speed (float), Jump (trigger) and Grounded (bool) give
   /// keys 0 and 2.
   /// </summary>
   [Networked,Capacity(50)]
   public ref NetworkDictionary<int, AnimNetParam> parameters =>ref MakeRef<NetworkDictionary<int, AnimNetParam>>();

   public void Initialize(Animator _target)
   {
      animator = _target;
      for (int i = 0; i < animator.parameters.Length; i++)
      {
         if (animator.parameters[i].type != AnimatorControllerParameterType.Trigger)
         {
            parameters.Add(i, new AnimNetParam(animator.parameters[i]));
         }
      }
   }
   
   [ContextMenu("fratm ingiustamente incarcerat")]
   public void Initialize()
   {
      for (int i = 0; i < animator.parameters.Length; i++)
      {
         if (animator.parameters[i].type != AnimatorControllerParameterType.Trigger)
         {
            parameters.Add(i, new AnimNetParam(animator.parameters[i]));
         }
      }
   }

   public override void FixedUpdateNetwork()
   {
      if (!animator)
      {
         animator = GetComponent<Animator>();
         return;
      }

      if (parameters.Count <= 0)
      {
         return;
      }
      
      if (Object.HasInputAuthority)
      {
         for (int i = 0; i < animator.parameters.Length; i++)
         {
             if (animator.parameters[i].type != AnimatorControllerParameterType.Trigger)
             {
                // Set returns a modified copy, so the copy is written back with parameters.Set to
                // persist it.
                parameters.Set(i,parameters[i].Set(animator));
             }
         }
      }
      else
      {
         for (int i = 0; i < animator.parameters.Length; i++)
         {
             if (animator.parameters[i].type != AnimatorControllerParameterType.Trigger)
             {
                // Skips indices that were never added to the dictionary.
                if (parameters.ContainsKey(i))
                {
                    parameters[i].Get(animator);
                }
             }
         }
      }
      
   }
   
   [Rpc]
   public void SetTriggerRPC(int paramHash)
   {
       // The input-authority client skips the trigger, and a hash that matches none of the
       // Animator's parameters is ignored.
       if (Object.HasInputAuthority)
       {
           return;
       }

       if (!animator)
       {
           return;
       }
       
       
       if (animator.parameters.All(p => p.nameHash != paramHash))
       {
           return;
       }
       
       animator.SetTrigger(paramHash);
   }
}
