/*
 * Root component of a saber assembled from module groups. Instantiate creates a named object under
 * the given root with a SortingGroup, adds this component, and Construct adds a DriversController
 * and builds a smoothed and an unsmoothed child root. A listener on the group list rebuilds the
 * modules: both roots are cleared through SolvarenUtils.Clear, then one ModuleGroupController is
 * instantiated per group. Cut notifications are relayed to subscribers through NoteWasCutEvent.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

namespace BelbeVo {
    public class ZenroRexController : MonoBehaviour {
        public static ZenroRexController Instantiate(
            Transform saberRoot,
            GlobalConfig globalConfig,
            SolvarenObservableList<ModuleGroupConfig> groups,
            SaberType saberType,
            bool editorSaber = false) {
            GameObject saberGameObject = new GameObject("ZenroRex");
            saberGameObject.transform.SetParent(saberRoot, false);

            SortingGroup group = saberGameObject.AddComponent<SortingGroup>();
            // A SortingGroup sorts everything beneath it as one unit, and order 20 ranks that unit
            // against other groups.
            group.sortingOrder = 20;

            ZenroRexController controller = saberGameObject.AddComponent<ZenroRexController>();
            controller.Construct(globalConfig, groups, saberType, editorSaber);
            return controller;
        }

        public DriversController DriversController { get; private set; }
        public GlobalConfig GlobalConfig { get; private set; }
        public Transform SmoothieRoot { get; private set; }
        public Transform NonSmoothieRoot { get; private set; }
        /// <summary>
        /// An observable value that others can subscribe to; the editor preview sets it each time
        /// it reapplies placement.
        /// </summary>
        public readonly ObservableValue<SaberType> Type = new ObservableValue<SaberType>();
        public bool EditorSaber { get; private set; }

        private SolvarenObservableList<ModuleGroupConfig> _groups;

        private void Construct(
            GlobalConfig globalConfig, SolvarenObservableList<ModuleGroupConfig> groups, SaberType saberType, bool editorSaber) {
            _groups = groups;
            GlobalConfig = globalConfig;
            EditorSaber = editorSaber;
            Type.SetValue(saberType, this);
            DriversController = gameObject.AddComponent<DriversController>();
            // The roots must exist before Subscribe, because the group listener clears and fills
            // them.
            InitializeRoots();
            Subscribe();
        }

        private void InitializeRoots() {
            GameObject smoothieRoot = new GameObject("Smoothie");
            // Only children of this root lag behind the parent; NonSmoothie follows this transform
            // directly.
            smoothieRoot.AddComponent<Smoothie>().Construct(GlobalConfig);
            SmoothieRoot = smoothieRoot.transform;
            SmoothieRoot.SetParent(transform, false);

            NonSmoothieRoot = new GameObject("NonSmoothie").transform;
            NonSmoothieRoot.SetParent(transform, false);
        }

        private void Subscribe() {
            // Every change to the list rebuilds all groups instead of patching single entries.
            _groups.AddStateListener(ReloadGroups);
        }

        private void OnDestroy() {
            _groups.RemoveStateListener(ReloadGroups);
        }

        public event System.Action NoteWasCutEvent;

        /// <summary>
        /// EditorSabersManager forwards the editor's fake cuts through this method while the Swing
        /// preview is active.
        /// </summary>
        internal void NotifyNoteWasCut() {
            NoteWasCutEvent?.Invoke();
        }

        private void ReloadGroups(System.Collections.Generic.IReadOnlyList<ModuleGroupConfig> list) {
            // Both roots are emptied before the modules are recreated, so the saber matches the
            // list; an empty list leaves no modules at all.
            SolvarenUtils.Clear(SmoothieRoot);
            SolvarenUtils.Clear(NonSmoothieRoot);
            foreach (ModuleGroupConfig group in list) {
                ModuleGroupController.Instantiate(this, group);
            }
        }
    }
}
