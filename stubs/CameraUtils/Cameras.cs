// Stand-in for CameraUtils' camera effects: the host's part registers its cameras with their flags, and each
// registered effect is added to every camera it finds suitable (and removed again when unregistered).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CameraUtils.Core
{
    [Flags]
    public enum CameraFlags
    {
        Desktop = 1,
        HMD = 2,
        Mirror = 4
    }

    public sealed class RegisteredCamera
    {
        public RegisteredCamera(Camera camera, CameraFlags cameraFlags)
        {
            Camera = camera;
            CameraFlags = cameraFlags;
        }

        public Camera Camera { get; }
        public CameraFlags CameraFlags { get; }
    }

    public interface ICameraEffect
    {
        bool IsSuitableForCamera(RegisteredCamera registeredCamera);
        void HandleAddedToCamera(RegisteredCamera registeredCamera);
        void HandleRemovedFromCamera(RegisteredCamera registeredCamera);
    }

    public static class CamerasManager
    {
        private static readonly List<RegisteredCamera> Cameras = new List<RegisteredCamera>();
        private static readonly Dictionary<ICameraEffect, List<RegisteredCamera>> Effects = new Dictionary<ICameraEffect, List<RegisteredCamera>>();

        /// <summary>
        /// Stand-in only: the host's part registers a camera; registered effects that suit it are added.
        /// </summary>
        public static RegisteredCamera RegisterCamera(Camera camera, CameraFlags cameraFlags)
        {
            var registeredCamera = new RegisteredCamera(camera, cameraFlags);
            Cameras.Add(registeredCamera);
            foreach (var pair in Effects) TryAdd(pair.Key, pair.Value, registeredCamera);
            return registeredCamera;
        }

        public static void RegisterCameraEffect(ICameraEffect cameraEffect)
        {
            if (Effects.ContainsKey(cameraEffect)) return;
            var addedTo = new List<RegisteredCamera>();
            Effects[cameraEffect] = addedTo;
            foreach (var registeredCamera in Cameras) TryAdd(cameraEffect, addedTo, registeredCamera);
        }

        public static void UnRegisterCameraEffect(ICameraEffect cameraEffect)
        {
            if (!Effects.TryGetValue(cameraEffect, out var addedTo)) return;
            Effects.Remove(cameraEffect);
            foreach (var registeredCamera in addedTo) cameraEffect.HandleRemovedFromCamera(registeredCamera);
        }

        private static void TryAdd(ICameraEffect cameraEffect, List<RegisteredCamera> addedTo, RegisteredCamera registeredCamera)
        {
            if (!cameraEffect.IsSuitableForCamera(registeredCamera)) return;
            addedTo.Add(registeredCamera);
            cameraEffect.HandleAddedToCamera(registeredCamera);
        }
    }
}
