import lorbetor

# The delivery robot: its motor, on port 1, turns its wheel to carry the package to the goal.
wheel = lorbetor.port(1)

while not lorbetor.is_quitting():
    wheel.set_signal(0, 1)
    lorbetor.sleep()
