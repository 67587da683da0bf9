# Stand-in for the BPMN_RPA workflow engine that the designer drives through pythonnet: it reads a
# .flw file, runs its steps one at a time and finds the next step, with only what the designer calls.
import ast
import base64
import datetime
import importlib
import importlib.util
import json
import os
import types

SCRIPTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "Scripts")
OWN_KEYS = {"id", "name", "type", "IsStart", "module", "function", "class", "output_variable",
            "shape_description", "node", "label", "source", "target", "segments", "information",
            "connector", "category", "description", "icon", "mxcell", "row_id"}


class Step:
    def __init__(self, attributes):
        self.__dict__.update(attributes)


class LoopVariable:
    def __init__(self, name):
        self.name = name
        self.counter = 0


class WorkflowEngine:
    def __init__(self, input_parameter=None):
        self.input_parameter = input_parameter
        self.variables = {}
        self.loopvariables = []
        self.runlog = []
        self.error = None
        self.db = types.SimpleNamespace(error=None)
        self.exit_code = None
        self.modules = {}

    def open(self, filename):
        """Reads the step dictionaries of a .flw file: 17 header bytes, a record byte, a 4-byte id,
        then a 7-bit length-prefixed UTF-8 string holding Base64 of a JSON array."""
        with open(filename, "rb") as file:
            data = file.read()
        position, length, shift = 22, 0, 0
        while True:
            byte = data[position]
            position += 1
            length |= (byte & 0x7F) << shift
            shift += 7
            if byte < 0x80:
                break
        return json.loads(base64.b64decode(data[position:position + length]).decode("utf-8"))

    def get_flow(self, doc):
        return [Step(step) for step in doc]

    def run_flow(self, step, step_by_step=True):
        result = None
        name = str(getattr(step, "name", "") or getattr(step, "type", ""))
        if name.lower().startswith("exit with code "):
            self.exit_code = 0 if name.lower() == "exit with code ok" else -1
        elif getattr(step, "type", "") == "shape" and (getattr(step, "function", "") or getattr(step, "class", "")):
            result = self.run_function(step)
            output = getattr(step, "output_variable", "")
            if output:
                self.variables[output] = result
        self.runlog.append("{:%H:%M:%S}: {}: {}".format(datetime.datetime.now(), name, result))
        return result

    def run_function(self, step):
        attributes = step.__dict__
        module = attributes.get("module", "")
        classname = attributes.get("class", "")
        function = attributes.get("function", "")
        arguments = {key: self.argument(value, module) for key, value in attributes.items() if key not in OWN_KEYS}
        if not module:
            return getattr(self, function)(**arguments)
        if classname.startswith("%") and classname.endswith("%"):
            return getattr(self.variable(classname), function)(**arguments)
        target = getattr(self.load_module(module), classname) if classname else None
        if target is not None and not function:
            return target(**arguments)
        return getattr(target() if target is not None else self.load_module(module), function)(**arguments)

    def argument(self, value, module):
        """A "%name%" text is that variable; other text that reads as a Python literal is that
        literal. The engine's own functions get variable names as they are."""
        if not isinstance(value, str):
            return value
        if module and len(value) > 1 and value.startswith("%") and value.endswith("%"):
            return self.variable(value)
        try:
            return ast.literal_eval(value)
        except (ValueError, SyntaxError, TypeError):
            return value

    def variable(self, name):
        value = self.variables[name]
        loop = next((loop for loop in self.loopvariables if loop.name == name), None)
        return value[loop.counter] if loop else value

    def load_module(self, module):
        if module not in self.modules:
            if module.lower().endswith(".py"):
                path = module if os.path.isfile(module) else os.path.join(SCRIPTS, module)
                spec = importlib.util.spec_from_file_location(os.path.splitext(os.path.basename(path))[0], path)
                self.modules[module] = importlib.util.module_from_spec(spec)
                spec.loader.exec_module(self.modules[module])
            else:
                self.modules[module] = importlib.import_module(module)
        return self.modules[module]

    def get_next_step(self, step, flow, lastresult):
        if self.exit_code is not None:
            return None
        connectors = [item for item in flow if getattr(item, "type", "") == "connector" and getattr(item, "source", None) == step.id]
        if "exclusive gateway" in str(getattr(step, "type", "")).lower():
            connectors = [item for item in connectors if str(getattr(item, "value", "")).lower() == str(lastresult).lower()]
        if not connectors:
            return None
        return next((item for item in flow if getattr(item, "id", None) == connectors[0].target), None)

    def loop_items_check(self, loop_variable):
        """True while the list in loop_variable has an item at the loop's counter; each further
        check moves the loop on, and the loop ends (False) after the last item."""
        loop = next((loop for loop in self.loopvariables if loop.name == loop_variable), None)
        if loop is None:
            loop = LoopVariable(loop_variable)
            self.loopvariables.append(loop)
        else:
            loop.counter += 1
        if loop.counter < len(self.variables.get(loop_variable) or []):
            return True
        self.loopvariables.remove(loop)
        return False

    def get_input_parameter(self, as_dictionary=False):
        if as_dictionary and isinstance(self.input_parameter, str):
            return json.loads(self.input_parameter)
        return self.input_parameter
