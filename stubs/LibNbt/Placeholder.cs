namespace LibNbt { }
