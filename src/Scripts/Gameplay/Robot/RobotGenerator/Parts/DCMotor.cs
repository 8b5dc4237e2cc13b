/*
 * Adds velocity drive and braking for a DC motor joint on top of the motor base. Each physics step
 * OnPower lets the base publish readouts, refreshes the MotorJoint's angle and velocity, and reads
 * the seven-way signal. With a signal, it sets the angular X drive to pure velocity control and
 * ramps the target speed over the acceleration time. Without one, it damps the joint, ramps the
 * brake force over the brake time and locks the joint at its current angle once the joint is
 * nearly still. It then updates struggle state, audio and the RPM parameter, stores the input
 * state for the next step and returns the power draw.
 */
using BeauRoutine;
using UnityEngine;
using Beaudio;

namespace Lorbetor
{
    public class DCMotor : MotorBase
    {
        /// <summary>
        /// Scales brake force into the spring stiffness used while locked. A brakeForce of 5 gives
        /// spring 500 and damper 500 × 0.1 = 50.
        /// </summary>
        private const float k_ContinuousBrakeForceFactor = 100;

        private Property<float> m_BrakeTime;
        private Property<float> m_BrakeForce;

        private bool m_LockBrake; // Used to lock the motor in place until forcibly released.
        private float m_BrakingForce; // The current force level of the break.
        public override Class type
        {
            get { return Class.DCMotor; }
        }

        protected override void OnInit()
        {
            base.OnInit();

            m_BrakeTime = part.properties.Get<float>("brakeTime");
            m_BrakeForce = part.properties.Get<float>("brakeForce");
        }

        protected override void StartPower()
        {
            base.StartPower();
            // Starting locked holds the motor until a first signal clears the lock.
            m_LockBrake = true;
            m_BrakingForce = m_BrakeForce.Value;
        }

        protected override float OnPower(float inPower)
        {
            inPower = base.OnPower(inPower);
            
            // With no joint configured there is nothing to drive, and GetPowerDraw reads the
            // joint.
            if (m_MotorJoint.joint == null)
            {
	            return 0f;
            }

            float deltaTime = Time.fixedDeltaTime;
	        m_MotorJoint.Update(deltaTime);

	        SevenWaySignalDetector.State inputState = m_SignalDetector.Detect(signalListener, out float inputAxis);
	        // A flipped motor inverts the input, so the same signal turns it the other way.
	        if (m_IsFlipped.Value) inputAxis *= -1;

	        bool hasSignal = inputState != SevenWaySignalDetector.State.None;
	        // True when the previous step's state, stored at the end of OnPower, had a signal. So
	        // hasSignal && !isDifferent means a signal is being held, not just starting.
	        bool isDifferent = m_InputState != SevenWaySignalDetector.State.None;

            JointDrive jd = m_MotorJoint.joint.angularXDrive;
            float velocity = m_MotorJoint.velocity;
            
	        if (hasSignal)
	        {
                float force = m_Force.Value * inPower;
                jd.positionSpring = 0;
                // Zero spring and a huge damper make the drive a pure velocity controller, capped
                // by maximumForce.
                jd.positionDamper = 1e+30f;
                jd.maximumForce = force;
                // The current target speed, converted back to degrees and unswapped, is the
                // starting point of the ramp.
                float motorSpeed = (m_MotorJoint.joint.targetAngularVelocity.x * Mathf.Rad2Deg * m_MotorJoint.swapSign);
                float axisVelocity = inputAxis * m_Velocity.Value;
                // Mathf.Sign returns 1 for zero, so a stopped motor counts as turning positively.
                if (!isDifferent && Mathf.Sign(velocity) == Mathf.Sign(axisVelocity))
                {
                    // if we press the same direction while moving, keep the motor moving
                    motorSpeed = velocity;
                }
                float calcSpeed = axisVelocity;
                // With no acceleration time, or a zero target, the speed jumps straight to the
                // target. For example, maxVelocity 360, accelTime 0.5 and dt 0.02 give a step of
                // 14.4 deg/s.
                if (m_AccelTime.Value > 0 && !Mathf.Approximately(calcSpeed, 0))
                {
                    float step = m_Velocity.Value * (deltaTime / m_AccelTime.Value);
                    calcSpeed = Mathf.MoveTowards(motorSpeed, axisVelocity, step);
                }
                calcSpeed *= Mathf.Deg2Rad;
                m_MotorJoint.joint.targetAngularVelocity = new Vector3(calcSpeed * m_MotorJoint.swapSign, 0, 0);
            
                // Struggling starts below 5% of the commanded speed and clears only above 10%, so
                // the flag does not flicker around a single threshold.
                if(!isStruggling && Mathf.Abs(m_MotorJoint.velocity) < Mathf.Abs(axisVelocity * struggleFloor))
                {
                    isStruggling = true;
                }
                else if(isStruggling && Mathf.Abs(m_MotorJoint.velocity) > Mathf.Abs(axisVelocity * struggleCeiling))
                {
                    isStruggling = false;
                }

                m_LockBrake = false;
            }
	        else
	        {
	            if (!m_LockBrake)
	            {
	                // No movement input, let's use the brake.
	                if (isDifferent)
	                {
                        // The received a "stop" signal, so they we're expecting the brake to engage.
	                    // If we weren't anticipating it (i.e. just plugged it into a battery)
                        //  then we have to lock it in place over time.
	                    m_BrakingForce = m_BrakeTime.Value > 0 ? 0 : m_BrakeForce.Value;
	                }
	                
	                // With brakeForce 50, brakeTime 0.5 and dt 0.02, the step is 2, so full force
	                // is reached after 25 steps.
	                if (m_BrakeTime.Value > 0)
	                {
	                    float step = m_BrakeForce.Value * (Time.fixedDeltaTime / m_BrakeTime.Value);
	                    m_BrakingForce = Mathf.MoveTowards(m_BrakingForce, m_BrakeForce.Value, step);
	                }
                    
                    jd.positionDamper = m_BrakingForce;
                    jd.positionSpring = 0;

	                // The threshold is 10 deg/s of joint velocity. The resting angle leads the
	                // current angle by a quarter of one step's motion.
	                if (!m_LockBrake && Mathf.Abs(velocity) < 10)
	                {
	                    // If we aren't moving, lock the motor into place and let it brake for faster response.
	                    float restingAngle = m_MotorJoint.angle + velocity * Time.fixedDeltaTime * 0.25f;
	                    m_MotorJoint.joint.targetRotation = Quaternion.AngleAxis(restingAngle * m_MotorJoint.swapSign , Vector3.left);
	                    
	                    m_LockBrake = true;
	                }
	            }

                // Once locked, the spring holds the target rotation set above. This also applies
                // right after StartPower, because the lock starts set.
                if (m_LockBrake)
                {
                    float force = m_BrakeForce.Value;
                    jd.positionSpring = force * k_ContinuousBrakeForceFactor;
                    jd.positionDamper = jd.positionSpring * struggleCeiling;
                }

                // The force cap equals spring plus damper, so the brake is limited only by its own
                // settings.
                jd.maximumForce = jd.positionSpring + jd.positionDamper;
                // A zero target velocity makes the damper resist any motion.
                m_MotorJoint.joint.targetAngularVelocity = Vector3.zero;
            }

            m_MotorJoint.joint.angularXDrive = jd;

            // Struggle
            if (isStruggling)
            {
                // The struggle sound starts only while a signal is present. m_handle keeps it so
                // it can be stopped later.
                if (!m_handle.IsPlaying() & hasSignal)
                    m_handle = AudioEngine.PostEvent(-2014923534, m_AudioObject);
            }
            else if (m_handle.IsPlaying())
            {
                StopAudioEvent();
                // When struggling ends, the regular motor sound resumes if the motor is still
                // being driven.
                if (hasSignal)
                {
                    m_AudioPlayer.Play();
                }
            }

            // Start/Stop motor audio based on key held state
            if (hasSignal && !isDifferent)
                m_AudioPlayer.Play();
            else if (!hasSignal & isDifferent)
                StopAudioEvent();

            // Update RPM
            if (hasSignal)
            {
                // Divides the actual RPM by the midpoint between the configured maximum's RPM and
                // MaxRPM. With maxVelocity 600, that gives 100 RPM and a midpoint of 300, so a
                // velocity of 600 yields about 0.33.
                float rpm = Mathf.Abs(velocity) * VelToRPM /
                            Mathf.Lerp(m_Velocity.Value * VelToRPM, MaxRPM, 0.5f);
                m_AudioObject.Params.SetRealtime(-202991116, rpm);
            }

	        // This must be stored last, because the next step's isDifferent and brake logic read
	        // it.
	        m_InputState = inputState;
            // The draw scales with the absolute input, so zero input draws nothing.
            return GetPowerDraw(inputAxis);
        }
    }
}
