import lorbetor

# The bell robot: its motor, on port 1, swings its arm to ring the bell.
arm = lorbetor.port(1)

while not lorbetor.is_quitting():
    arm.set_signal(0, 1)
    lorbetor.sleep()
