# Plain stand-in for the engine's Keyboard script: there is no keyboard to drive here, so it does nothing.


def sendkeys(text, interval=0.05):
    pass


def wait_for_hotkey(key, alt=False, ctrl=False, shift=False):
    pass
