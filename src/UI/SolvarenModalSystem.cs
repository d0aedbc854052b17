/*
 * Keeps one static stack of open modals. Each entry holds the component, its host transform and
 * its opening state. OpenModal pauses the top and pushes a new, parsed modal with a close callback
 * bound to its entry. Close pops that entry, destroys it and resumes the new top with its stored
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelbeVo.UI
{
    /// <summary>
    /// Opens modals over the screen (canvas) that holds the given transform. Modals stack: opening one
    /// pauses the modal below, and closing it resumes that one. Opening a modal on another screen
    /// interrupts the modals left open on the first.
    /// </summary>
    public static class SolvarenModalSystem
    {
        private static readonly List<Entry> Stack = new List<Entry>();

        public static void OpenModal<T>(Transform parent, object? modifyInputContext) where T : SolvarenUIComponentV2, ISolvarenModal
        {
            Canvas canvas = parent.GetComponentInParent<Canvas>();
            // With no canvas above parent, the scene root serves as the host.
            Transform host = canvas != null ? canvas.transform : parent.root;

            // Modals whose screen was destroyed are gone already.
            Stack.RemoveAll(entry => entry.Component == null);
            // Example: a picker is open on screen A and a field on screen B opens a modal; the
            // picker is interrupted and destroyed before B's modal is pushed.
            if (Stack.Count > 0 && Stack[Stack.Count - 1].Host != host)
            {
                InterruptAll();
            }

            if (Stack.Count > 0)
            {
                Stack[Stack.Count - 1].Modal.Pause();
            }

            T modal = SolvarenUIComponentV2.Instantiate<T>(host);
            var opened = new Entry(modal, modal, host, modifyInputContext);
            Stack.Add(opened);
            opened.Modal.Resume(modifyInputContext, () => Close(opened));
        }

        private static void Close(Entry entry)
        {
            // A repeated close callback, or one whose entry was already interrupted or pruned,
            // finds nothing and does nothing.
            if (!Stack.Remove(entry))
            {
                return;
            }

            Dispose(entry);
            if (Stack.Count == 0)
            {
                return;
            }

            Entry below = Stack[Stack.Count - 1];
            // The modal below gets a fresh close callback and the same state object it was opened
            // with.
            below.Modal.Resume(below.State, () => Close(below));
        }

        private static void InterruptAll()
        {
            // Walks from the top down, so each modal is interrupted before the ones below it.
            for (int i = Stack.Count - 1; i >= 0; i--)
            {
                Stack[i].Modal.Interrupt();
                Dispose(Stack[i]);
            }

            Stack.Clear();
        }

        private static void Dispose(Entry entry)
        {
            // Destroy takes effect only at the end of the frame, so deactivating first hides the
            // modal at once.
            entry.Component.gameObject.SetActive(false);
            Object.Destroy(entry.Component.gameObject);
        }

        private sealed class Entry
        {
            public readonly SolvarenUIComponentV2 Component;
            public readonly ISolvarenModal Modal;
            public readonly Transform Host;
            public readonly object? State;

            public Entry(SolvarenUIComponentV2 component, ISolvarenModal modal, Transform host, object? state)
            {
                Component = component;
                Modal = modal;
                Host = host;
                State = state;
            }
        }
    }
}
