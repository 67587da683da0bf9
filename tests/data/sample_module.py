def get_total(amount, rate=2):
    """Multiplies the amount by the rate.

    Returns: the total."""
    return amount * rate


class Calculator:
    def __init__(self, start=0):
        self.value = start

    def add(self, number):
        """Adds the number. Returns: the new value."""
        self.value += number
        return self.value
