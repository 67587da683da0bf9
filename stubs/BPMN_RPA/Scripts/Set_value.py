# Stand-in for the engine's Set_value script: returns a value to the workflow engine.


def value_to_variable(value, convert_to_list=False):
    if convert_to_list and not isinstance(value, list):
        return list(value) if isinstance(value, (tuple, set)) else [value]
    return value
