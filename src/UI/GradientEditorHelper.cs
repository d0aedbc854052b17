/*
 * Keeps a working ColorGradient and the index of the selected control point for an editor. Points
 * are inserted at the slot their time dictates, and moving a point in time removes and reinserts
 * it, so an already time-ordered list stays ordered apart from the clamped start and end clusters.
 * SelectPoint clamps the index and, on an empty gradient, inserts a white point at time 0.
 * SetGradient and DeleteSelectedPoint rely on this to keep a selection.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.UI {
    public class GradientEditorHelper {
        public ColorGradient Gradient = ColorGradient.White;
        public int SelectedPointIndex;

        public void SetGradient(ColorGradient gradient) {
            Gradient = ColorGradient.Copy(gradient);
            SelectPoint(SelectedPointIndex);
        }

        public void SetInterpolationType(InterpolationType type) {
            Gradient.interpolationType = type;
        }
        
        public float GetSelectedPointTime() {
            return Gradient.controlPoints[SelectedPointIndex].time;
        }

        public Color GetSelectedPointValue() {
            return Gradient.controlPoints[SelectedPointIndex].value;
        }

        /// <summary>
        /// Example with three points: index 7 becomes 2 and -1 becomes 0. With no points, the clamp
        /// gives 0 and a white point is inserted there, which calls back here with index 0.
        /// </summary>
        public void SelectPoint(int index) {
            if (index >= Gradient.controlPoints.Count) {
                index = Gradient.controlPoints.Count - 1;
            }

            if (index < 0) {
                index = 0;
            }

            if (Gradient.controlPoints.Count > 0) {
                SelectedPointIndex = index;
            }
            else {
                InsertPointAndSelect(0f, Color.white);
            }
        }

        /// <summary>
        /// Selection moves to the previous point; deleting index 0 clamps back to 0.
        /// </summary>
        public void DeleteSelectedPoint() {
            Gradient.controlPoints.RemoveAt(SelectedPointIndex);
            SelectPoint(SelectedPointIndex - 1);
        }

        public void InsertPointAndSelect(float time, Color value) {
            int newIndex = GetInsertIndex(time);

            Gradient.controlPoints.Insert(newIndex, new ColorGradient.ControlPoint(time, value));
            SelectPoint(newIndex);
        }

        /// <summary>
        /// Removing and reinserting places the point where its new time sorts, and the selection
        /// follows it.
        /// </summary>
        public void ChangeSelectedPointTime(float newTime) {
            var value = Gradient.controlPoints[SelectedPointIndex].value;
            
            Gradient.controlPoints.RemoveAt(SelectedPointIndex);
            InsertPointAndSelect(newTime, value);
        }

        public void ChangeSelectedPointValue(Color newValue) {
            var point = Gradient.controlPoints[SelectedPointIndex];
            point.value = newValue;
            Gradient.controlPoints[SelectedPointIndex] = point;
        }

        public Color GetPointValue(int index) {
            if (index >= Gradient.controlPoints.Count) {
                index = Gradient.controlPoints.Count - 1;
            }

            if (index < 0) {
                index = 0;
            }

            if (Gradient.controlPoints.Count > 0) {
                return Gradient.controlPoints[index].value;
            }

            return Color.white;
        }

        /// <summary>
        /// Ties go to the later index because of &lt;=: points at 0.25 and 0.75 with time 0.5
        /// return 1. An empty gradient returns 0.
        /// </summary>
        public int GetClosestPointIndex(float time) {
            float distance = float.MaxValue;
            int index = 0;

            for (int i = 0; i < Gradient.controlPoints.Count; i++) {
                float newDistance = GetPointDistance(i, time);

                if (newDistance <= distance) {
                    distance = newDistance;
                    index = i;
                }
            }

            return index;
        }

        public float GetPointDistance(int index, float time) {
            return Mathf.Abs(time - Gradient.controlPoints[index].time);
        }
     
        /// <summary>
        /// First finds the slot after every point whose time is not greater than time. Then it
        /// keeps that slot out of the leading run of points at or below 0 and the trailing run at
        /// or above 1.
        /// </summary>
        private int GetInsertIndex(float time) {
            int nextIndex = 0;
            
            for (int i = 0; i < Gradient.controlPoints.Count; i++) {
                if (Gradient.controlPoints[i].time > time) {
                    nextIndex = i;
                    break;
                }

                nextIndex = i + 1;
            }
            
            int lastStart = -1;
            
            for (int i = 0; i < Gradient.controlPoints.Count; i++) {
                if (Gradient.controlPoints[i].time > 0f) {
                    break;
                }

                lastStart = i;
            }

            int firstEnd = -1;
            
            for (int i = Gradient.controlPoints.Count - 1; i >= 0; i--) {
                if (Gradient.controlPoints[i].time < 1f) {
                    break;
                }

                firstEnd = i;
            }
            
            /*
             * Must not insert inside the starting or ending points cluster.
             */
            if (lastStart >= 0 && nextIndex <= lastStart) {
                // Example: with times 0, 0, 0.5, 1, 1, a time of -0.2 first gives slot 0, which
                // moves to 2, past both starting zeros.
                nextIndex = lastStart + 1;
            }
            
            if (firstEnd >= 0 && nextIndex > firstEnd) {
                // With the same times, a time of 1 first gives slot 5, which moves back to 3, just
                // before the ending ones.
                nextIndex = firstEnd;
            }

            return nextIndex;
        }
    }
}
