/*
 * Bundles optional leg, arm, gaze, face and particle requests and pushes the present ones onto a
 * human's controllers in one call. Apply adds each as a temporary state at the human's rulescript
 * priorities and gathers the handles and removal actions into a Handle. Passing that Handle to
 * Release later takes all of them back.
 */
using System;
using System.Collections.Generic;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
    public struct HumanAnimationState
    {
        public Algebraic.Option<LegAnimationKey> legState;
        public Algebraic.Option<ArmAnimationKey> armState;
        public Algebraic.Option<StareKey> gazeState;
        public Transform customGazeTarget;
        public Algebraic.Option<FacialAnimationKey> faceState;

        public Algebraic.Option<SpeechBubbleKey> speechSprite;

        public HeadParticleKey[] particleState;

        public void Apply(HumanAdultController inHuman, out Handle outHandle)
        {
            var contr = inHuman.Controllers;
            var prio = inHuman.config.priorities;
            // Starting from default leaves every handle null, which Release relies on to skip the
            // parts that were never applied.
            outHandle = default;

            foreach (var animation in legState.ToEnumerable())
            {
                contr.legsController.AddTemporaryState(animation, out outHandle.legHandle, prio.rulescriptLegs);
            }

            foreach (var animation in armState.ToEnumerable())
            {
                contr.armsController.AddTemporaryState(animation, out outHandle.armHandle, prio.rulescriptArms);
            }

            foreach (var state in gazeState.ToEnumerable())
            {
                // LegacyCustom uses customGazeTarget directly with no distance limit; other keys
                // are resolved by the gaze controller, also with unlimited distance.
                if (state == StareKey.LegacyCustom)
                {
                    var gaze = new HumanGazeController.GazeTarget
                    {
                        target = customGazeTarget,
                        maxDistance = Mathf.Infinity
                    };
                    contr.gazeController.AddTemporaryState(gaze, out outHandle.gazeHandle, prio.rulescriptGaze);
                }
                else
                {
                    contr.gazeController.AddTemporaryState(state, out outHandle.gazeHandle, prio.rulescriptGaze);
                }
            }

            foreach (var state in faceState.ToEnumerable())
            {
                // Speech animation
                if (Enum.IsDefined(typeof(SpokenFacialAnimationKey), (SpokenFacialAnimationKey) state))
                {
                    // With a speech sprite, the human speaks through SaySomething and its result
                    // becomes the face handle. Without one, the spoken face is added directly, the
                    // head plays Talk, and the face's removal action becomes the handle.
                    outHandle.faceHandle = speechSprite
                        .Match<Action>(spriteKey =>
                        {
                            inHuman.SaySomething((SpokenFacialAnimationKey) state, out var res, spriteKey);
                            return res;
                        }, unit =>
                        {
                            contr.faceController.AddRevokableSpokenAnimation((SpokenFacialAnimationKey) state,
                                out Action actionToInvoke);
                            contr.headController.AnimateHead(HeadAnimationKey.Talk);
                            return actionToInvoke;
                        });
                }

                //Silent face animation
                if (Enum.IsDefined(typeof(StaticFacialAnimationKey), (StaticFacialAnimationKey) state))
                {
                    // The same key is also tested against the static enum; when it is defined
                    // there, faceHandle ends up holding the static animation's removal action.
                    contr.faceController.AddStaticAnimation((StaticFacialAnimationKey) state, out outHandle.faceHandle,
                        prio.rulescriptFace);
                }
            }

            if (particleState != null)
            {
                // One removal action per particle key, each removing exactly the Playing state it
                // added.
                outHandle.particleHandles = new List<Action>();
                foreach (var particle in particleState)
                {
                    inHuman.IOBehaviours.particleSystem
                        .state[particle]
                        .AddTemporaryState(HumanParticleSystem.ParticleState.Playing, out var particleHandle,
                            StateArbiter.Priority.Neutral);
                    // The closure captures this iteration's key and handle, so each action removes
                    // its own particle state.
                    outHandle.particleHandles.Add(() =>
                    {
                        inHuman.IOBehaviours.particleSystem
                            .state[particle]
                            .RemoveState(particleHandle);
                    });
                }
            }
        }

        /// <summary>
        /// Everything one Apply added; a field left null means that part was never added.
        /// </summary>
        public struct Handle
        {
            public StateArbiter<LegAnimationKey>.Handle legHandle;
            public StateArbiter<ArmAnimationKey>.Handle armHandle;
            public StateArbiter<HumanGazeController.GazeTarget>.Handle gazeHandle;
            public Action faceHandle;
            public List<Action> particleHandles;


            /// <summary>
            /// Removes the arm, leg and gaze states, then runs the face and particle removal
            /// actions; a default Handle does nothing.
            /// </summary>
            public void Release(HumanAdultController inHuman)
            {
                var contr = inHuman.Controllers;
                if (armHandle != null)
                {
                    contr.armsController.RemoveState(armHandle);
                }

                if (legHandle != null)
                {
                    contr.legsController.RemoveState(legHandle);
                }

                if (gazeHandle != null)
                {
                    contr.gazeController.RemoveState(gazeHandle);
                }

                faceHandle?.Invoke();
                particleHandles?.ForEach(action => action());
            }
        }
    }
}
