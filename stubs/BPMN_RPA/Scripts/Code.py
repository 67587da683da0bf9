# Stand-in for the engine's Code script: reads a Python module's classes, functions, docstrings and
# defaults for the designer, shows an object's properties and writes a script that runs a flow.
import ast
import json
import os


def _tree(module, code=""):
    if not code:
        with open(module, encoding="utf-8") as file:
            code = file.read()
    return ast.parse(code)


def _function(tree, name, classname=""):
    body = tree.body
    if classname:
        body = next((node.body for node in tree.body if isinstance(node, ast.ClassDef) and node.name == classname), [])
    return next((node for node in body if isinstance(node, (ast.FunctionDef, ast.AsyncFunctionDef)) and node.name == name), None)


def get_default_input_parameters(module, classname, function):
    """(parameter, default) pairs of the function's signature, "" where there is no default."""
    node = _function(_tree(module), function, classname)
    if node is None:
        return []
    arguments = node.args
    defaults = [""] * (len(arguments.args) - len(arguments.defaults)) + [ast.unparse(default) for default in arguments.defaults]
    pairs = [(argument.arg, default) for argument, default in zip(arguments.args, defaults)]
    return pairs + [(argument.arg, "" if default is None else ast.unparse(default))
                    for argument, default in zip(arguments.kwonlyargs, arguments.kw_defaults)]


class Code:
    def __init__(self):
        self.properties = ""

    def get_functions_from_module(self, path):
        tree = _tree(path)
        return [[node for node in tree.body if isinstance(node, ast.ClassDef)],
                [node for node in tree.body if isinstance(node, (ast.FunctionDef, ast.AsyncFunctionDef))]]

    def get_docstring_from_code(self, module, name, code, classname):
        node = _function(_tree(module, code), name, classname)
        return (ast.get_docstring(node) or "") if node is not None else ""

    def get_properties(self, obj):
        if isinstance(obj, dict):
            values = obj
        elif hasattr(obj, "__dict__"):
            values = {key: value for key, value in vars(obj).items() if not key.startswith("_")}
        else:
            values = {"value": obj}
        self.properties = json.dumps(values, default=str)

    def create_flow_script(self, flowfile, folder, input_parameter=""):
        script = os.path.join(folder, os.path.splitext(os.path.basename(flowfile))[0] + ".py")
        with open(script, "w", encoding="utf-8") as file:
            file.write("from BPMN_RPA.WorkflowEngine import WorkflowEngine\n\n"
                       "engine = WorkflowEngine({})\n"
                       "flow = engine.get_flow(engine.open({!r}))\n"
                       "step = next((item for item in flow if getattr(item, 'IsStart', False)), None)\n"
                       "result = None\n"
                       "while step is not None:\n"
                       "    output = engine.run_flow(step, True)\n"
                       "    result = result if output is None else output\n"
                       "    step = engine.get_next_step(step, flow, result)\n"
                       "print('\\n'.join(engine.runlog))\n".format(input_parameter, flowfile))
        return script
