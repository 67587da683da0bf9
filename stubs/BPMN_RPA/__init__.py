# Stand-in for the BPMN_RPA Python workflow engine that the designer drives through pythonnet.
