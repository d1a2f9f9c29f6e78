global using zendeDex.Services;
