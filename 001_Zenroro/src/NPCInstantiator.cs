/*
 * Loads Ready Player Me avatars from a URL and parents each one at zero offset under a given
 * transform. It gives each avatar the female or male animator controller. Each avatar's skinned
 * mesh renderer goes into a list, which lets DestroyAvatars remove every loaded avatar, including
 * on application quit. InstantiateNPCAsync yields every frame until the completion or failure
 * handler clears the loading flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ReadyPlayerMe.Core;
using UnityEngine;

public class NPCInstantiator : MonoBehaviour {
    public AvatarConfig[] avatarConfigs = null;
    bool loading = false;
    private SkinnedMeshRenderer meshRenderer = null;
    public RuntimeAnimatorController maleAnimatorController;
    public RuntimeAnimatorController femaleAnimatorController;

    private List<SkinnedMeshRenderer> meshRenderersList = new List<SkinnedMeshRenderer>();

    public async void InstantiateNPCAsync(string _url, Transform parentTransform)
    {
        AvatarObjectLoader avatarLoader = new AvatarObjectLoader();
        avatarLoader.LoadAvatar(_url);

        // The avatar name on the Animator picks the controller: a name containing "Feminine" gets
        // femaleAnimatorController and any other name gets maleAnimatorController.
        avatarLoader.OnCompleted += (sender, args) =>
        {
            GameObject avatar = args.Avatar;
            avatar.transform.SetParent(parentTransform);
            avatar.transform.localPosition = Vector3.zero;
            avatar.transform.localRotation = Quaternion.identity;

            Animator animator = avatar.GetComponent<Animator>();

            if (animator.avatar.name.Contains("Feminine"))
            {
                animator.runtimeAnimatorController = femaleAnimatorController;
            }
            else
            {
                animator.runtimeAnimatorController = maleAnimatorController;
            }

            // Root motion is off, so animations do not move the avatar away from the parent's
            // origin.
            animator.applyRootMotion = false;
            animator.enabled = true;

            meshRenderer = avatar.GetComponentInChildren<SkinnedMeshRenderer>();
            meshRenderer.enabled = true;
            // The renderer is the handle DestroyAvatars later uses to find the avatar's Animator
            // object.
            meshRenderersList.Add(meshRenderer);
            loading = false;
        };

        avatarLoader.OnFailed += (sender, args) =>
        {
            Debug.LogError("Failed to load avatar: " + args);
            loading = false;
        };

        // Both handlers reset this flag, and that reset is what ends the wait loop below.
        loading = true;

        while (loading == true)
        {
            await Task.Yield();
        }
    }

    /// <summary>
    /// Destroys the avatar object holding each tracked renderer. Entries that were already
    /// destroyed compare as null and are skipped.
    /// </summary>
    public void DestroyAvatars()
    {
        foreach (SkinnedMeshRenderer meshRenderer in meshRenderersList)
        {
            if (meshRenderer)
            {
                DestroyImmediate(meshRenderer.GetComponentInParent<Animator>().gameObject);
            }
        }
        meshRenderersList.Clear();
    }

    private void OnApplicationQuit()
    {
        DestroyAvatars();
    }
}
