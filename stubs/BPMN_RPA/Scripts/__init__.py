# Stand-in for the scripts of the BPMN_RPA workflow engine.
