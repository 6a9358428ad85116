// Stand-in for Cinemachine 3 (cameras, orbital follow, mouse control, brain, extensions); it only holds what the
// game's scripts call. The brain places its camera where the live CinemachineCamera is, blending on a change.
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Unity.Cinemachine
{
    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 ReferenceUp;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    /// <summary>A value with a range, moved by input.</summary>
    [Serializable]
    public struct InputAxis
    {
        public float Value;
        public float Center;
        public Vector2 Range;
        public bool Wrap;

        /// <summary>v kept in the range: wrapped round, or clamped.</summary>
        public float ClampValue(float v)
        {
            float span = Range.y - Range.x;
            if (Wrap && span > 0f) return Range.x + Mathf.Repeat(v - Range.x, span);
            return Mathf.Clamp(v, Range.x, Range.y);
        }
    }

    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }

        public Styles Style;
        public float Time;

        public CinemachineBlendDefinition(Styles style, float time)
        {
            Style = style;
            Time = time;
        }

        // How far along the blend is at t (0..1) of its time.
        internal float Ease(float t) => Style == Styles.Linear ? t : Style == Styles.EaseIn || Style == Styles.HardIn ? t * t
            : Style == Styles.EaseOut || Style == Styles.HardOut ? 1f - (1f - t) * (1f - t) : t * t * (3f - 2f * t);
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static long _enables;
        internal long enabledAt;

        /// <summary>The live camera is the enabled one with the highest priority; the latest enabled wins a tie.</summary>
        public int Priority;
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        /// <summary>False: the next update is a cut (extensions get a negative deltaTime).</summary>
        public bool PreviousStateIsValid { get; set; }
        public CameraState State { get; private set; }

        protected virtual void OnEnable()
        {
            enabledAt = ++_enables;
            PreviousStateIsValid = false;
        }

        /// <summary>Works out where the camera is this frame: the body (orbital follow, else its own place), the
        /// extensions at Stage.Body, then the aim at LookAt (else the followed target when it has a body).</summary>
        internal CameraState UpdateState(float deltaTime)
        {
            var state = new CameraState { RawPosition = transform.position, RawOrientation = transform.rotation, ReferenceUp = Vector3.up };
            var orbit = GetComponent<CinemachineOrbitalFollow>();
            bool body = orbit != null && orbit.enabled && Follow != null;
            if (body) state.RawPosition = orbit.Place(Follow);
            float dt = PreviousStateIsValid ? deltaTime : -1f;
            foreach (var extension in GetComponents<CinemachineExtension>())
                if (extension.enabled) extension.Call(this, CinemachineCore.Stage.Body, ref state, dt);
            Transform aim = LookAt != null ? LookAt : body ? Follow : null;
            Vector3 look = aim != null ? aim.position - state.RawPosition : Vector3.zero;
            if (look.sqrMagnitude > 1e-10f) state.RawOrientation = Quaternion.LookRotation(look, state.ReferenceUp);
            transform.position = state.RawPosition;
            transform.rotation = state.RawOrientation;
            PreviousStateIsValid = true;
            State = state;
            return state;
        }
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase { }

    /// <summary>Keeps the camera on a sphere round the followed target: VerticalAxis is the pitch in degrees,
    /// HorizontalAxis the heading from behind the target (0 = behind), RadialAxis a factor on Radius.</summary>
    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public float Radius = 1.5f;
        public Vector3 TargetOffset;
        public InputAxis HorizontalAxis = new InputAxis { Range = new Vector2(-180f, 180f), Wrap = true };
        public InputAxis VerticalAxis = new InputAxis { Value = 17.5f, Center = 17.5f, Range = new Vector2(-10f, 45f) };
        public InputAxis RadialAxis = new InputAxis { Value = 1f, Center = 1f, Range = new Vector2(0.5f, 2f) };

        internal Vector3 Place(Transform target)
        {
            // Headed as the target faces, about the world's up.
            Vector3 forward = Vector3.ProjectOnPlane(target.forward, Vector3.up);
            float yaw = forward.sqrMagnitude > 1e-8f ? Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg : 0f;
            Quaternion turn = Quaternion.Euler(0f, yaw, 0f);
            Quaternion around = Quaternion.Euler(VerticalAxis.Value, yaw + HorizontalAxis.Value, 0f);
            return target.position + turn * TargetOffset + around * new Vector3(0f, 0f, -Radius * RadialAxis.Value);
        }
    }

    /// <summary>While enabled, moves the orbital follow's pitch by the mouse (up looks up) and the right stick, and
    /// its zoom by the scroll wheel (up zooms in), each kept in its axis's range.</summary>
    public class CinemachineInputAxisController : MonoBehaviour
    {
        public float mouseGain = 0.1f; // degrees per unit of mouse movement
        public float stickSpeed = 90f; // degrees per second at full throw
        public float scrollGain = 0.1f; // zoom per notch

        void Update()
        {
            var orbit = GetComponent<CinemachineOrbitalFollow>();
            if (orbit == null) return;
            var mouse = Mouse.current;
            float pitch = -mouse.delta.ReadValue().y * mouseGain;
            if (Gamepad.current != null) pitch -= Gamepad.current.rightStick.ReadValue().y * stickSpeed * Time.deltaTime;
            orbit.VerticalAxis.Value = orbit.VerticalAxis.ClampValue(orbit.VerticalAxis.Value + pitch);
            orbit.RadialAxis.Value = orbit.RadialAxis.ClampValue(orbit.RadialAxis.Value - mouse.scroll.ReadValue().y * scrollGain);
        }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage,
            ref CameraState state, float deltaTime);

        internal void Call(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
    }

    /// <summary>On the camera's object: each LateUpdate (after the follow targets have moved) puts the camera where
    /// the live virtual camera is, blending from where it was by DefaultBlend when the live camera changes.</summary>
    [DefaultExecutionOrder(-1)] // after CameraFrame (-5), before the screens that read the camera
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);

        CinemachineVirtualCameraBase _live;
        CinemachineBlendDefinition _blend;
        float _blended = -1f; // seconds into the blend, or -1 when not blending
        Vector3 _fromPosition;
        Quaternion _fromRotation;

        void LateUpdate()
        {
            CinemachineVirtualCameraBase live = null;
            foreach (var cam in StandIn.All<CinemachineVirtualCameraBase>())
                if (cam != null && cam.isActiveAndEnabled && (live == null || cam.Priority > live.Priority
                    || (cam.Priority == live.Priority && cam.enabledAt > live.enabledAt)))
                    live = cam;
            if (live == null) return;
            if (live != _live)
            {
                // A change of camera blends from where this camera is now, unless it is the first or a cut.
                _blended = _live != null && DefaultBlend.Style != CinemachineBlendDefinition.Styles.Cut && DefaultBlend.Time > 0f ? 0f : -1f;
                _blend = DefaultBlend;
                _fromPosition = transform.position;
                _fromRotation = transform.rotation;
                _live = live;
            }
            var state = live.UpdateState(Time.deltaTime);
            Vector3 position = state.RawPosition;
            Quaternion rotation = state.RawOrientation;
            if (_blended >= 0f)
            {
                _blended += Time.deltaTime;
                float k = _blend.Ease(Mathf.Clamp01(_blended / _blend.Time));
                position = Vector3.Lerp(_fromPosition, position, k);
                rotation = Quaternion.Slerp(_fromRotation, rotation, k);
                if (_blended >= _blend.Time) _blended = -1f;
            }
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}
