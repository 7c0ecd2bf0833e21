// Stand-in for the XR Interaction Toolkit's selection (interactors, sockets, grab interactables,
// teleport anchors), the controller's haptics, Unity UI's Button and UnityEvent: written from what
// src/ calls. It is not the toolkit; a haptic pulse prints one line with the game time.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        protected void Add(Delegate call) => calls.Add(call);
        protected void Remove(Delegate call) => calls.Remove(call);

        /// <summary>A copy, so a listener may remove itself while the event runs.</summary>
        protected Delegate[] Calls => calls.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class BaseInteractionEventArgs
    {
        public XRBaseInteractor interactorObject { get; set; }
        public XRBaseInteractable interactableObject { get; set; }
    }

    public class SelectEnterEventArgs : BaseInteractionEventArgs { }

    public class SelectExitEventArgs : BaseInteractionEventArgs { }

    public class XRBaseController : MonoBehaviour
    {
        public bool SendHapticImpulse(float amplitude, float duration)
        {
            Host.Log($"haptic: {name} pulses {amplitude:0.00} for {duration:0.00} s");
            return true;
        }
    }

    /// <summary>
    /// Host-side: the interaction manager's select enter and exit, as the player's hands, rays and the
    /// sockets' hovering would ask for them.
    /// </summary>
    public static class XRInteractionManager
    {
        /// <summary>
        /// Records the selection on both sides, then fires the interactor's selectEntered, then the
        /// interactable's. A disabled side or an inactive socket selects nothing; a selection either side
        /// already holds ends first.
        /// </summary>
        public static bool SelectEnter(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!interactor || !interactor.canSelect || !interactable || !interactable.isActiveAndEnabled)
                return false;
            if (interactable.firstInteractorSelecting == interactor) return true;
            if (interactable.isSelected) SelectExit(interactable.firstInteractorSelecting, interactable);
            if (interactor.hasSelection) SelectExit(interactor, interactor.firstInteractableSelected);

            interactor.firstInteractableSelected = interactable;
            interactable.firstInteractorSelecting = interactor;
            var args = new SelectEnterEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.Selecting();
            interactor.selectEntered.Invoke(args);
            interactable.selectEntered.Invoke(args);
            return true;
        }

        public static bool SelectExit(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (interactable.firstInteractorSelecting != interactor) return false;
            interactor.firstInteractableSelected = null;
            interactable.firstInteractorSelecting = null;
            var args = new SelectExitEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.Deselecting();
            interactor.selectExited.Invoke(args);
            interactable.Exited(args);
            return true;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public class XRBaseInteractor : MonoBehaviour
    {
        public UnityEvent<SelectEnterEventArgs> selectEntered = new UnityEvent<SelectEnterEventArgs>();
        public UnityEvent<SelectExitEventArgs> selectExited = new UnityEvent<SelectExitEventArgs>();

        public XRBaseInteractable firstInteractableSelected { get; internal set; }
        public bool hasSelection => firstInteractableSelected != null;

        internal virtual bool canSelect => isActiveAndEnabled;
    }

    public class XRBaseInputInteractor : XRBaseInteractor
    {
        public XRBaseController xrController;
    }

    public class XRSocketInteractor : XRBaseInteractor
    {
        public bool socketActive = true;

        internal override bool canSelect => base.canSelect && socketActive;
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public class XRBaseInteractable : MonoBehaviour
    {
        public UnityEvent<SelectEnterEventArgs> selectEntered = new UnityEvent<SelectEnterEventArgs>();
        public UnityEvent<SelectExitEventArgs> selectExited = new UnityEvent<SelectExitEventArgs>();

        public XRBaseInteractor firstInteractorSelecting { get; internal set; }
        public bool isSelected => firstInteractorSelecting != null;

        internal virtual void Selecting() { }
        internal virtual void Deselecting() { }
        internal virtual void Exited(SelectExitEventArgs args) => selectExited.Invoke(args);
    }

    /// <summary>
    /// Held kinematic without gravity; on release the body gets back the state it had when it was
    /// taken, before selectExited fires.
    /// </summary>
    public class XRGrabInteractable : XRBaseInteractable
    {
        private bool wasKinematic, usedGravity;

        internal override void Selecting()
        {
            var rb = GetComponent<Rigidbody>();
            if (!rb) return;
            (wasKinematic, usedGravity) = (rb.isKinematic, rb.useGravity);
            (rb.isKinematic, rb.useGravity) = (true, false);
        }

        internal override void Deselecting()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb) (rb.isKinematic, rb.useGravity) = (wasKinematic, usedGravity);
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public class TeleportingEventArgs : BaseInteractionEventArgs { }

    /// <summary>Fires teleporting when the teleport interactor lets go of it.</summary>
    public class TeleportationAnchor : XRBaseInteractable
    {
        public UnityEvent<TeleportingEventArgs> teleporting = new UnityEvent<TeleportingEventArgs>();

        internal override void Exited(SelectExitEventArgs args)
        {
            base.Exited(args);
            teleporting.Invoke(new TeleportingEventArgs { interactorObject = args.interactorObject, interactableObject = args.interactableObject });
        }
    }
}
