// Stand-in for Ready Player Me's avatar loader (not the real SDK): fetches the .glb and its metadata over HTTP and imports it.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SharpGLTF.Schema2;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public enum Lod { High, Medium, Low }

    public class AvatarConfig : ScriptableObject
    {
        public Lod Lod;
    }

    public static class AvatarEndpoints
    {
        public static string GetAvatarPublicUrl(string avatarId) => $"https://models.readyplayer.me/{avatarId}.glb";
    }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
    }

    public class FailureEventArgs : EventArgs
    {
        public string Message { get; set; }
        public string Url { get; set; }
        public override string ToString() => Message;
    }

    public class AvatarObjectLoader
    {
        private static readonly HttpClient s_http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly bool m_useDefaultAnimatorController;

        public AvatarObjectLoader(bool useDefaultAnimatorController = false)
        {
            m_useDefaultAnimatorController = useDefaultAnimatorController;
        }

        /// <summary>Seconds the fetch may take.</summary>
        public int Timeout { get; set; } = 60;
        /// <summary>
        /// This stub does not apply AvatarConfig to the request; the SDK adds its settings, such as
        /// the LOD, to the model URL's query.
        /// </summary>
        public AvatarConfig AvatarConfig { get; set; }
        public event EventHandler<CompletionEventArgs> OnCompleted;
        public event EventHandler<FailureEventArgs> OnFailed;

        /// <summary>
        /// Loads an avatar id or .glb URL: the model and its metadata (the .json beside it) are fetched,
        /// imported on the main thread of the call, and reported in a later frame.
        /// </summary>
        public async void LoadAvatar(string url)
        {
            string glbUrl = url != null && url.Contains("://") ? url : AvatarEndpoints.GetAvatarPublicUrl(url);
            await Task.Yield();
            GameObject avatar;
            try
            {
                var uri = new Uri(glbUrl);
                string path = uri.GetLeftPart(UriPartial.Path);
                byte[] glb, metadata;
                EngineHost.BeginIO();
                try
                {
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout));
                    glb = await s_http.GetByteArrayAsync(EngineHost.ResolveUrl(glbUrl), timeout.Token);
                    metadata = await s_http.GetByteArrayAsync(EngineHost.ResolveUrl(path.Substring(0, path.LastIndexOf('.')) + ".json"), timeout.Token);
                }
                finally
                {
                    EngineHost.EndIO();
                }
                string gender = (string)JObject.Parse(System.Text.Encoding.UTF8.GetString(metadata))["outfitGender"];
                avatar = GltfImporter.Build(ModelRoot.ParseGLB(glb), System.IO.Path.GetFileNameWithoutExtension(uri.AbsolutePath));
                Animator animator = avatar.AddComponent<Animator>();
                animator.avatar = new Avatar(gender == "feminine" ? "FeminineAnimationAvatar" : "MasculineAnimationAvatar");
                if (m_useDefaultAnimatorController) animator.runtimeAnimatorController = new RuntimeAnimatorController("AvatarAnimatorController");
            }
            catch (Exception e)
            {
                OnFailed?.Invoke(this, new FailureEventArgs { Message = e.Message, Url = glbUrl });
                return;
            }
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = glbUrl });
        }
    }
}

namespace ReadyPlayerMe.Core.Data
{
    public class CoreSettings : ScriptableObject { }
}
