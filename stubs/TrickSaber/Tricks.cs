// Stand-in for TrickSaber's tricks, whose types and members the interop looks up by name. A trick
// holds the saber's trick model: a spin turns the original saber model, a throw hides it and sends the
// trick model (an inactive copy until then) flying. The host's part starts and ends the tricks; the
// methods the interop patches are kept from inlining.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TrickSaber
{
    public class SaberTrickModel
    {
        public SaberTrickModel(GameObject originalSaberModel)
        {
            OriginalSaberModel = originalSaberModel;
            TrickModel = Object.Instantiate(originalSaberModel);
            TrickModel.SetActive(false);
        }

        public GameObject OriginalSaberModel { get; }
        public GameObject TrickModel { get; }
    }
}

namespace TrickSaber.Tricks
{
    /// <summary>
    /// It must sit outside the original saber model, which a throw deactivates.
    /// </summary>
    public abstract class Trick : MonoBehaviour
    {
        protected SaberTrickModel SaberTrickModel;
        protected bool Active;

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public void Init(SaberTrickModel saberTrickModel) => SaberTrickModel = saberTrickModel;

        public abstract void OnTrickStart();

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public void EndTrick() => Reset();

        protected abstract void Reset();
    }

    public class SpinTrick : Trick
    {
        private const float DegreesPerSecond = 720f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnTrickStart() => Active = true;

        private void Update()
        {
            if (Active) SaberTrickModel.OriginalSaberModel.transform.localRotation *= Quaternion.Euler(DegreesPerSecond * Time.deltaTime, 0f, 0f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Reset()
        {
            Active = false;
            SaberTrickModel.OriginalSaberModel.transform.localRotation = Quaternion.identity;
        }
    }

    public class ThrowTrick : Trick
    {
        private const float Speed = 5f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnTrickStart()
        {
            var original = SaberTrickModel.OriginalSaberModel.transform;
            SaberTrickModel.TrickModel.transform.SetPositionAndRotation(original.position, original.rotation);
            SaberTrickModel.TrickModel.SetActive(true);
            SaberTrickModel.OriginalSaberModel.SetActive(false);
            Active = true;
        }

        private void Update()
        {
            if (!Active) return;
            var trickModel = SaberTrickModel.TrickModel.transform;
            trickModel.position += trickModel.forward * (Speed * Time.deltaTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Reset()
        {
            Active = false;
            SaberTrickModel.TrickModel.SetActive(false);
            SaberTrickModel.OriginalSaberModel.SetActive(true);
        }
    }
}
